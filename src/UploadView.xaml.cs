/*
 * Page whose XAML is loaded in the constructor, with load errors shown as a localized alert. While
 * the page is visible, the Subscribe and Unsubscribe extension calls for UploadViewModel are
 * paired across appearing and disappearing.
 */
using CMSMobile.Helpers.Tools;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadView : ContentPage
    {
        public UploadView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                // The exception is caught, so construction still finishes after a failed XAML
                // load.
                DisplayAlert(Localize.GetString("Error"), e.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnAppearing()
        {
            this.Subscribe<UploadViewModel>();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Mirrors the Subscribe in OnAppearing, so each appearance is matched by one removal.
            this.Unsubscribe<UploadViewModel>();
            base.OnDisappearing();
        }
    }
}
