/*
 * Page code-behind that loads its compiled XAML and subscribes to AddQCListViewModel only while
 * shown, pairing each subscribe with an unsubscribe.
 */
using CMSMobile.Helpers.Tools;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    /// <summary>
    /// Interaction logic for AddQCListView.xaml
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddQCListView : ContentPage
    {
        public AddQCListView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // A XAML load failure becomes a localized alert instead of escaping the
                // constructor.
                DisplayAlert(CMSMobile.Localize.GetString("Error"), ex.Message, CMSMobile.Localize.GetString("OK"));
            }

        }

        protected override void OnAppearing()
        {
            this.Subscribe<AddQCListViewModel>();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Undoes the subscribe made in OnAppearing.
            this.Unsubscribe<AddQCListViewModel>();
            base.OnDisappearing();
        }
    }
}
