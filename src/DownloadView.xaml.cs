/*
 * Compiles its XAML layout and shows a localized error alert instead of failing construction if
 * loading it throws. It calls Subscribe for DownloadViewModel each time the page appears and
 * Unsubscribe each time it disappears.
 */
using CMSMobile.Helpers.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadView : ContentPage
    {
        public DownloadView()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                // The exception is caught, so the page is still created and the alert shows its
                // message.
                DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnAppearing()
        {
            this.Subscribe<DownloadViewModel>();
            
            base.OnAppearing();
        }
        
        protected override void OnDisappearing()
        {
            // Mirrors OnAppearing, so each appearance's Subscribe call is matched by one
            // Unsubscribe call.
            this.Unsubscribe<DownloadViewModel>();

            base.OnDisappearing();
        }
    }
}
