/*
 * Loads this page's compiled XAML, showing any load error as a localized alert, and ties a
 * WorkItemViewModel subscription to the page's visible lifetime.
 */
using CMSMobile.Helpers.Tools;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkItemView : ContentPage
    {
        public WorkItemView ()
        {
            try
            {
                InitializeComponent ();
            }
            catch (Exception ex)
            {
                // The exception is shown rather than rethrown, so the page is still constructed
                // when its XAML fails to load.
                DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnAppearing()
        {
            this.Subscribe<WorkItemViewModel>();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Matches the Subscribe call in OnAppearing, so the subscription lasts only while the
            // page is on screen.
            this.Unsubscribe<WorkItemViewModel>();
            base.OnDisappearing();
        }
    }
}
