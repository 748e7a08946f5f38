/*
 * Content page that loads its XAML layout and holds a SelectCompanyViewModel subscription only
 * while it is on screen.
 */
using CMSMobile.Helpers.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    public partial class SelectCompanyView : ContentPage
    {
        public SelectCompanyView()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                // A layout failure is shown as an alert instead of thrown, so the constructor
                // still returns a page.
                DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnAppearing()
        {
            // Paired with the Unsubscribe call in OnDisappearing, so the subscription lasts only
            // while the page is showing.
            this.Subscribe<SelectCompanyViewModel>();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            this.Unsubscribe<SelectCompanyViewModel>();

            base.OnDisappearing();
        }
    }
}
