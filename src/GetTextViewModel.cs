/*
 * Backs a modal dialog that edits one string under a given title and label. OK raises OKSelected,
 * where the listener reads Text, and then pops the modal. Cancel pops without raising anything, so
 * whatever was typed goes unused.
 */
using System;
using Xamarin.Forms;

namespace CMSMobile
{
    public class GetTextViewModel : ViewModelBase
    {
        private string text;

        public event EventHandler OKSelected;

        public GetTextViewModel(string title, string label, string text)
        {
            this.text = text;
            Title = title;
            Label = label;

            OKCommand = new Command(
                execute: _ => OKCommandExecute());
            CancelCommand = new Command(
                execute: _ => CancelCommandExecute());
        }

        // Properties

        public string Title { get; private set; }
        public string Label { get; private set; }

        public string Text
        {
            get { return text; }
            set
            {
                if (text != value)
                {
                    text = value;
                    OnPropertyChanged("Text");
                }
            }
        }

        // Commands

        public Command OKCommand { get; }

        private void OKCommandExecute()
        {
            // The event is raised before the pop, so listeners run while the dialog is still on
            // the navigation stack.
            OKSelected?.Invoke(this, EventArgs.Empty);
            Navigation.PopModal();
        }

        public Command CancelCommand { get; }

        private void CancelCommandExecute()
        {
            Navigation.PopModal();
        }
    }
}
