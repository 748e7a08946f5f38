/*
 * Settings page that builds its XAML layout, alerts on failure, and holds a SettingsViewModel
 * subscription only while visible.
 */
using System;
using CMSMobile.Helpers.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentPage
    {
        public SettingsView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                // Catching the exception here means the page is still created even if its layout
                // failed to load.
                DisplayAlert(Localize.GetString("Error"), e.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnAppearing()
        {
            // Undone in OnDisappearing, so the two calls must stay paired.
            this.Subscribe<SettingsViewModel>();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            this.Unsubscribe<SettingsViewModel>();
            base.OnDisappearing();
        }
    }
}
