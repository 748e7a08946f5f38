/*
 * Xamarin.Forms page that builds its XAML layout, shows a localized alert if that fails, and holds
 * a DeficiencyViewModel subscription only while visible.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CMSMobile.Helpers.Tools;

namespace CMSMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeficiencyView : ContentPage
    {
        public DeficiencyView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // The alert is not awaited, so construction finishes even when the layout failed
                // to load.
                DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnAppearing()
        {
            this.Subscribe<DeficiencyViewModel>();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Undoes the subscription made in OnAppearing, keeping the calls paired across
            // repeated show and hide cycles.
            this.Unsubscribe<DeficiencyViewModel>();
            base.OnDisappearing();
        }
    }
}
