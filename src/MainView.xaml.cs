/*
 * Shows the main page bound to a new MainViewModel and blocks back navigation. Each appearance
 * subscribes for MainViewModel and each disappearance unsubscribes. The first appearance also
 * starts the view model's startup tasks on a background thread.
 */
using System;
using CMSMobile.Helpers.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainView : ContentPage
    {
        /// <summary>
        /// Stays true until the first appearance with a MainViewModel context, so startup runs once
        /// per page instance.
        /// </summary>
        bool firstStart = true;

        public MainView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                // A XAML load failure shows an alert instead of throwing, and the binding context
                // is still set.
                DisplayAlert(Localize.GetString("Error"), e.Message, Localize.GetString("OK"));
            }

            BindingContext = new MainViewModel();
           
            // Avoid ability to navigate back
            NavigationPage.SetHasBackButton(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so it does nothing.
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            this.Subscribe<MainViewModel>();

            if (this.BindingContext is MainViewModel && firstStart)
            {
                // Cleared before the startup tasks start, so a page that appears again while they
                // run does not start them a second time.
                firstStart = false;

                // Runs off the UI thread, so OnAppearing returns without waiting for the startup
                // tasks.
                System.Threading.Tasks.Task.Run(() =>
                {
                    (this.BindingContext as MainViewModel).DoStartupTasks();
                });
            }
        }

        protected override void OnDisappearing()
        {
            this.Unsubscribe<MainViewModel>();

            base.OnDisappearing();
        }
    }
}
