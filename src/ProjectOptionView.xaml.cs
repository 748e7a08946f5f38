/*
 * Code-behind for the page that edits one project option: it loads its XAML, reports a load
 * failure in a localized alert, and attaches a ProjectOptionViewModel while the page is shown.
 */
using CMSMobile.Helpers.Tools;
using System;
using Xamarin.Forms;
namespace CMSMobile
{
    public partial class ProjectOptionView : ContentPage
    {
        public ProjectOptionView()
        {
            try
            {
             
                InitializeComponent();
               
            }
            catch (Exception e)
            {
                // Not awaited, so construction finishes even if the layout failed.
                DisplayAlert(Localize.GetString("Error"), e.Message, Localize.GetString("OK"));
            }
          
        }


        protected override void OnAppearing()
        {
            this.Subscribe<ProjectOptionViewModel>();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            this.Unsubscribe<ProjectOptionViewModel>();
            base.OnDisappearing();
        }
    }
}
