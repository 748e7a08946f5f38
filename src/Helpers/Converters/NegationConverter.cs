using System;
using System.Globalization;
using Xamarin.Forms;

namespace CMSMobile
{
    /// <summary>
    /// Negates a bool, e.g. IsEnabled="{Binding IsBusy, Converter=...}" enables a control while
    /// nothing runs.
    /// </summary>
    public class NegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
