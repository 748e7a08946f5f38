/*
 * Xamarin.Forms page that loads its XAML layout, showing a localized error alert if loading
 * throws, and subscribes to SelectLocationViewModel while visible, unsubscribing when it
 * disappears.
 */
using CMSMobile.Helpers.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectLocationView : ContentPage
    {
        public SelectLocationView()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                // The alert's task is not awaited, so the constructor returns while the alert is
                // still showing.
                DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnAppearing()
        {
            this.Subscribe<SelectLocationViewModel>();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Undoes the subscription made in OnAppearing.
            this.Unsubscribe<SelectLocationViewModel>();

            base.OnDisappearing();
        }
    }
}
