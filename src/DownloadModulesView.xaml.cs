/*
 * Code-behind for a Xamarin.Forms page whose constructor loads its compiled XAML layout and shows
 * an alert with the exception message if loading throws.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadModulesView : ContentPage
    {
        public DownloadModulesView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception e)
            {
                // The returned task is not awaited, so the constructor finishes without waiting
                // for the alert.
                DisplayAlert(Localize.GetString("Error"), e.Message, Localize.GetString("OK"));
            }
        }
    }
}
