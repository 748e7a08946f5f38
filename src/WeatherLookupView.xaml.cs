/*
 * Page that builds its compiled XAML, shows an alert with the exception message if that fails, and
 * pairs Subscribe and Unsubscribe calls for WeatherLookupViewModel with each appearance.
 */
using CMSMobile.Helpers.Tools;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WeatherLookupView : ContentPage
    {
        public WeatherLookupView()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                // The exception is caught, so the page is still constructed after the alert.
                this.DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
            }
        }
        protected override void OnAppearing()
        {
            this.Subscribe<WeatherLookupViewModel>();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Matches the Subscribe in OnAppearing, so each appearance is balanced.
            this.Unsubscribe<WeatherLookupViewModel>();
            base.OnDisappearing();
        }
    }
}
