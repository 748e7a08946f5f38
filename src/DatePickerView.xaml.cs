/*
 * Xamarin.Forms page that builds its XAML layout and shows a localized error alert if that fails,
 * calling Subscribe for DatePickerViewModel when it appears and the matching Unsubscribe when it
 * disappears.
 */
using System;
using CMSMobile.Helpers.Tools;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatePickerView : Xamarin.Forms.ContentPage
    {
        public DatePickerView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // The alert task is discarded, so the constructor returns without waiting for the
                // user to close it.
                _ = DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnAppearing()
        {
            this.Subscribe<DatePickerViewModel>();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            this.Unsubscribe<DatePickerViewModel>();
            base.OnDisappearing();
        }
    }
}
