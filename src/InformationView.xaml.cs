/*
 * Page that loads its XAML layout, showing a localized alert if loading fails, and holds an
 * InformationViewModel subscription only while it is on screen.
 */
using CMSMobile.Helpers.Tools;
using System;
using Xamarin.Forms;

namespace CMSMobile
{
    public partial class InformationView : ContentPage
    {
        public InformationView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // A layout failure is shown to the user as an alert instead of letting the
                // exception leave the constructor.
                DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.Subscribe<InformationViewModel>();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Matches the Subscribe call in OnAppearing, so each appearance is paired with one
            // removal.
            this.Unsubscribe<InformationViewModel>();
        }
    }
}
