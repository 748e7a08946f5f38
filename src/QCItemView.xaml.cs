/*
 * Code-behind for a QC item page: it loads its XAML, shows a localized alert if that throws, and
 * attaches a QCItemViewModel while the page is visible.
 */
using CMSMobile.Helpers.Tools;
using System;
using Xamarin.Forms;

namespace CMSMobile
{
	public partial class QCItemView : ContentPage
	{
		public QCItemView()
		{
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // Not awaited, so the constructor still completes.
                DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnAppearing()
        {
            this.Subscribe<QCItemViewModel>();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            this.Unsubscribe<QCItemViewModel>();
            base.OnDisappearing();
        }

    }
}
