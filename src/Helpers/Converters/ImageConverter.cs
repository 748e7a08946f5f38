using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace CMSMobile
{
    /// <summary>
    /// Shows a photo from its GUID: photo files are stored under their GUID in Settings.FilePath.
    /// A photo without a GUID or without its file shows no image. The ConverterParameter (the
    /// size the page shows the photo at, e.g. 300) is left to the Image's own layout, since the
    /// shared code has no means to scale a picture.
    /// </summary>
    public class ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Guid guid))
                return null;

            var fileName = Settings.FilePath + guid.ToString();
            var tools = Globals.Instance.Tools;
            if (tools == null || !tools.FileExists(fileName))
                return null;

            return ImageSource.FromFile(fileName);
        }

        /// <summary>
        /// Gives the GUID back from a photo file's image, or null for any other image.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is FileImageSource source && Guid.TryParse(Path.GetFileName(source.File), out var guid))
                return guid;

            return null;
        }
    }
}
