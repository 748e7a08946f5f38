/*
 * Deficiencies page that shows an alert if its layout fails to load and holds a subscription for
 * the deficiency list only while on screen.
 */
using CMSMobile.Helpers.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeficienciesView : ContentPage
    {
        public DeficienciesView()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception exc)
            {
                // The exception is not rethrown, so the page is still constructed after the alert.
                DisplayAlert(Localize.GetString("Error"), exc.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnAppearing()
        {
            this.Subscribe<DeficienciesViewModel, Deficiency>(listViewDeficiencies);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Matches the type arguments of the Subscribe call in OnAppearing.
            this.Unsubscribe<DeficienciesViewModel, Deficiency>();
            base.OnDisappearing();
        }

    }
}
