using System;
using System.Globalization;
using Xamarin.Forms;

namespace CMSMobile
{
    /// <summary>
    /// Shows an int? in an Entry: null is empty text, and empty text sets null.
    /// </summary>
    public class NullableIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int number ? number.ToString(culture) : string.Empty;
        }

        /// <summary>
        /// Text that is no whole number (e.g. "-" while typing "-5") leaves the bound value as it
        /// was.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (string.IsNullOrWhiteSpace(text))
                return null;

            if (int.TryParse(text, NumberStyles.Integer, culture, out var number))
                return number;

            return Binding.DoNothing;
        }
    }
}
