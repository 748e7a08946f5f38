using System;
using CMSMobile.Helpers.Tools;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CMSMobile
{
    /// <summary>
    /// XAML markup extension that puts a localized text in place, e.g.
    /// Text="{local:Translate Download}" or Text="{local:Translate Text=Download}".
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        /// <summary>
        /// Key of the text in the strings resource
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Returns the text for the key, or the key itself when the resource lacks it.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return Text == null ? string.Empty : Localize.GetString(Text);
        }
    }
}
