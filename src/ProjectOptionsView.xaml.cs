/*
 * Code-behind for a tabbed page of project options: it loads its XAML, shows a localized alert if
 * loading throws, and ties a ProjectOptionsViewModel to the page between appearing and
 * disappearing.
 */
using System;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CMSMobile.Helpers.Tools;

namespace CMSMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectOptionsView : TabbedPage
    {
        public ProjectOptionsView()
        {
            try {
                InitializeComponent();
            } catch (Exception exc) {
                // Runs unawaited from the constructor, and the page object is still created.
                DisplayAlert(Localize.GetString("Error"), exc.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnAppearing()
        {
            this.Subscribe<ProjectOptionsViewModel>();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            this.Unsubscribe<ProjectOptionsViewModel>();
            base.OnDisappearing();
        }
    }
}
