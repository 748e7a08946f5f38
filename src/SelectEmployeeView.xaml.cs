/*
 * Page whose layout loads from XAML at construction, with any load error shown in an alert, and
 * which calls Subscribe for SelectEmployeeViewModel while visible and Unsubscribe when hidden.
 */
using CMSMobile.Helpers.Tools;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectEmployeeView : ContentPage
	{
		public SelectEmployeeView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the page still gets built even when its layout
                // fails to load.
                DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
            }
        }



        protected override void OnAppearing()
        {
            this.Subscribe<SelectEmployeeViewModel>();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Matches the Subscribe call in OnAppearing, so each showing of the page is paired
            // with one Unsubscribe.
            this.Unsubscribe<SelectEmployeeViewModel>();
            base.OnDisappearing();
        }
    }
}
