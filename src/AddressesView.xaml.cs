/*
 * A Xamarin.Forms page that reports XAML load failures as a localized alert and holds an
 * AddressesViewModel subscription only while visible.
 */
using System;
using CMSMobile.Helpers.Tools;
using Xamarin.Forms;

namespace CMSMobile
{
    public partial class AddressesView : ContentPage
    {
        public AddressesView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                // The alert is not awaited, so the constructor returns and the page may be only
                // partly built.
                DisplayAlert(Localize.GetString("Error"), e.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnAppearing()
        {
            // Paired with the Unsubscribe call in OnDisappearing.
            this.Subscribe<AddressesViewModel>();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            this.Unsubscribe<AddressesViewModel>();
            base.OnDisappearing();
        }
    }
}
