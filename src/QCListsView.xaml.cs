/*
 * Code-behind for the QC lists page: it loads its XAML, shows a localized alert if that throws,
 * and while visible subscribes a QCListsViewModel for QCList items, passing the page's list view.
 */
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
            this.Subscribe<QCListsViewModel, QCList>(this.listViewQCLists);
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            // Uses the same two type arguments as the call in OnAppearing.
            this.Unsubscribe<QCListsViewModel, QCList>();
            base.OnDisappearing();
        }
    }
}
