/*
 * Page that builds its XAML UI, showing a localized alert if that fails, and holds a
 * MachineOperationViewModel subscription only while it is on screen.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CMSMobile.Helpers.Tools;

namespace CMSMobile
{
    public partial class MachineOperationView : ContentPage
    {
        public MachineOperationView()
        {
            // An exception here is shown to the user rather than thrown out of the constructor.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex) { DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK")); }
        }

        protected override void OnAppearing()
        {
            this.Subscribe<MachineOperationViewModel>();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Pairs with the Subscribe call in OnAppearing.
            this.Unsubscribe<MachineOperationViewModel>();

            base.OnDisappearing();
        }

    }
}
