using System;
using System.Globalization;
using Xamarin.Forms;

namespace CMSMobile
{
    /// <summary>
    /// Turns a size (double) into an absolute GridLength for a row height or column width, and
    /// back.
    /// </summary>
    public class DoubleToGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new GridLength(System.Convert.ToDouble(value, culture), GridUnitType.Absolute);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is GridLength length ? length.Value : 0d;
        }
    }
}
