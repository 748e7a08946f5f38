using System;
using System.Globalization;
using Xamarin.Forms;

namespace CMSMobile
{
    /// <summary>
    /// Shows a date (DateTime or DateTime?) as the device's short date; no date shows as empty
    /// text.
    /// </summary>
    public class DateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime date))
                return string.Empty;

            return Globals.Instance.Tools?.ToShortDateString(date) ?? date.ToString("d", culture);
        }

        /// <summary>
        /// Reads a date from text; empty or unreadable text gives null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text && DateTime.TryParse(text, culture, DateTimeStyles.None, out var date))
                return date;

            return null;
        }
    }
}
