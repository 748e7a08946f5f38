/*
 * Builds the page's XAML layout, showing any load failure as a localized alert, and hooks the
 * photo list up with the photos view model only while the page is on screen.
 */
using CMSMobile.Helpers.Tools;
using System;
using Xamarin.Forms;

namespace CMSMobile
{
	public partial class PhotosView : ContentPage
	{
        public PhotosView()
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
            // Paired with the Unsubscribe call in OnDisappearing, so each appearance of the page
            // adds exactly one hookup.
            this.Subscribe<PhotosViewModel, Photo>(listViewPhotos);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            this.Unsubscribe<PhotosViewModel, Photo>();
            base.OnDisappearing();
        }
    }
}
