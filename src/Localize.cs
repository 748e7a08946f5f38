using CMSMobile.Properties;

namespace CMSMobile
{
    /// <summary>
    /// Gives the app's texts from the strings resource (Properties/Resources.resx).
    /// </summary>
    public static class Localize
    {
        /// <summary>
        /// Returns the text stored under the key in the current UI culture, or the key itself
        /// when the resource has no such entry. With arguments, the text is used as a format
        /// string, e.g. GetString("LoadingPhoto", 3, 10) gives "Loading photo 3 of 10...".
        /// </summary>
        /// <param name="key">Name of the resource entry</param>
        /// <param name="args">Values for the text's {0}, {1}, ... placeholders</param>
        public static string GetString(string key, params object[] args)
        {
            if (string.IsNullOrEmpty(key))
                return string.Empty;

            string text = Resources.ResourceManager.GetString(key) ?? key;
            return args != null && args.Length > 0 ? string.Format(text, args) : text;
        }
    }
}
