/*
 * Code-behind for a photo page: it builds its XAML layout, shows a localized alert if that throws,
 * and ties a PhotoViewModel to the page while it is on screen.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CMSMobile.Helpers;
using CMSMobile.Helpers.Tools;

namespace CMSMobile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PhotoView : ContentPage
	{
		public PhotoView ()
		{
			try
			{
				InitializeComponent ();
			}
			catch(Exception ex)
			{
				// The alert is not awaited from the constructor, so the page is still created even
				// when its layout failed.
				DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
			}

		}

        protected override void OnAppearing()
        {
            // Attach the view model to this page
            this.Subscribe<PhotoViewModel>();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Clean up this view model
            this.Unsubscribe<PhotoViewModel>();

            base.OnDisappearing();
        }
    }
}
