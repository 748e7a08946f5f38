/*
 * Hosts the material delivery page, showing a localized alert if the XAML fails to load and tying
 * a MaterialDeliveryViewModel subscription to the time the page is on screen.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CMSMobile.Helpers.Tools;
namespace CMSMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MaterialDeliveryView : ContentPage
    {
        public MaterialDeliveryView()
        {
            // A XAML load failure is shown to the user instead of escaping the constructor; the
            // alert is not awaited.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
            }
        }
        protected override void OnAppearing()
        {
            this.Subscribe<MaterialDeliveryViewModel>();
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            // Undoes the Subscribe made in OnAppearing, so each appearance is matched by one
            // removal.
            this.Unsubscribe<MaterialDeliveryViewModel>();
            base.OnDisappearing();
        }
    }
}
