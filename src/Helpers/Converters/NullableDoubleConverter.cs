using System;
using System.Globalization;
using Xamarin.Forms;

namespace CMSMobile
{
    /// <summary>
    /// Shows a double? in an Entry: null is empty text, and empty text sets null.
    /// </summary>
    public class NullableDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double number ? number.ToString(culture) : string.Empty;
        }

        /// <summary>
        /// Text that is no number (e.g. "-" while typing "-1.5") leaves the bound value as it was.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (string.IsNullOrWhiteSpace(text))
                return null;

            if (double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, culture, out var number))
                return number;

            return Binding.DoNothing;
        }
    }
}
