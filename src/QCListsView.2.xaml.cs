using CMSMobile.Helpers;
using CMSMobile.Helpers.Tools;
using System;
using Xamarin.Forms;

namespace CMSMobile
{
    public partial class QCListsView : ContentPage
    {
        public QCListsView()
        {
            // A XAML load failure is shown as an alert, so the page still opens without its
            // controls.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnAppearing()
        {
            // Subscribe is given the list view while Unsubscribe is given the page, so any rule
            // tying the two together lives in the unshown helpers.
            this.Subscribe<QCListsViewModel, QCItem>(this.listViewQCLists);
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            this.Unsubscribe<QCListsViewModel, QCItem>(this);
            base.OnDisappearing();
        }
    }
}
