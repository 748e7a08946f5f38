/*
 * Code-behind for a page that loads its XAML layout, shows any load error in an alert, and calls
 * Subscribe for GetTextViewModel on appearing and Unsubscribe on disappearing.
 */
using CMSMobile.Helpers.Tools;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    public partial class GetTextView : ContentPage
    {
        public GetTextView()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                // The error is shown rather than rethrown, so the page is still constructed.
                DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
            }          
        }


        protected override void OnAppearing()
        {
            this.Subscribe<GetTextViewModel>();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Matches the Subscribe call in OnAppearing, so each appearance is paired with one
            // release.
            this.Unsubscribe<GetTextViewModel>();
            base.OnDisappearing();
        }
    
    }
}
