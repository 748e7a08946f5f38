/*
 * Page that loads its XAML, shows a localized alert if that fails, and passes its report list view
 * to a Subscribe call keyed by DailyReportsViewModel and DailyReport while visible.
 */
using CMSMobile.Helpers.Tools;
using Xamarin.Forms;

namespace CMSMobile
{
    public partial class DailyReportsView : ContentPage
    {
        public DailyReportsView()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                // The exception is caught rather than rethrown, so the page is still constructed
                // even if its layout failed to load.
                DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnAppearing()
        {
            this.Subscribe<DailyReportsViewModel, DailyReport>(listViewDailyReports);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Pairs with the Subscribe in OnAppearing, which runs again each time the page
            // reappears.
            this.Unsubscribe<DailyReportsViewModel, DailyReport>();
            base.OnDisappearing();
        }
    }
}
