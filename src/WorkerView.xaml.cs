/*
 * Code-behind for a Xamarin.Forms page that builds its XAML layout, shows a localized alert if
 * that throws, and subscribes for WorkerViewModel only while the page is shown.
 */
using CMSMobile.Helpers.Tools;
using Xamarin.Forms;

namespace CMSMobile
{
    public partial class WorkerView : ContentPage
    {
        public WorkerView()
        {
            try
            {
                InitializeComponent();
            }
            catch (System.Exception ex)
            {
                DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnAppearing()
        {
            this.Subscribe<WorkerViewModel>();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Mirrors the Subscribe call in OnAppearing, so each appearance is paired with one
            // unsubscribe when the page leaves view.
            this.Unsubscribe<WorkerViewModel>();
            base.OnDisappearing();
        }
    }
}
