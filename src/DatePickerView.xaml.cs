using System;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatePickerView : Xamarin.Forms.ContentPage
    {
        public DatePickerView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // Constructors cannot await, so the alert task is discarded and construction still
                // completes.
                _ = DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
            }
        }
    }
}
