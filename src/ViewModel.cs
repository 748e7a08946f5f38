using System;
using CMSMobile.Helpers.Tools;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace CMSMobile
{
    /// <summary>
    /// Base of the view models: property change notification, and alerts and list scrolling sent
    /// through MessagingCenter to the page that subscribed the view model.
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Message that carries a DisplayAlertArgs to the page
        /// </summary>
        public const string MessageKey = "Message";

        /// <summary>
        /// Message that carries the item the page's list scrolls to
        /// </summary>
        public const string ScrollToItemKey = "ScrollToItem";

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected internal void DisplayMessage(string message)
        {
            DisplayAlert(new DisplayAlertArgs(Localize.GetString("Information"), message, null, Localize.GetString("OK")));
        }

        protected internal void DisplayError(string message)
        {
            DisplayAlert(new DisplayAlertArgs(Localize.GetString("Error"), message, null, Localize.GetString("OK")));
        }

        /// <summary>
        /// Asks a yes/no question; answer gets true for yes.
        /// </summary>
        protected void DisplayQuestion(string message, Action<bool> answer)
        {
            DisplayAlert(new DisplayAlertArgs(Localize.GetString("Question"), message, Localize.GetString("Yes"), Localize.GetString("No"), answer));
        }

        protected void ScrollToItem<T>(T item)
        {
            MessagingCenter.Send<ViewModel, T>(this, ScrollToItemKey, item);
        }

        private void DisplayAlert(DisplayAlertArgs args)
        {
            MessagingCenter.Send<ViewModel, DisplayAlertArgs>(this, MessageKey, args);
        }
    }
}
