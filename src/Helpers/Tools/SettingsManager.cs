/*
 * Keeps each Settings property in Preferences under the property's own name, so LoadSettings and
 * SaveSettings must use the same keys; renaming a property loses its saved value. Keys never saved
 * get the defaults in LoadSettings, and null texts are saved as empty.
 */
using Xamarin.Essentials;

namespace CMSMobile.Helpers.Tools
{
    /// <summary>
    /// Loads and saves the settings in the app's preferences, so they last across restarts.
    /// </summary>
    public static class SettingsManager
    {
        public static Settings LoadSettings()
        {
            // Preferences cannot hold an int?, so no project is stored as -1; any negative value
            // reads back as null, e.g. -1 gives null and 7 gives 7.
            int projectID = Preferences.Get(nameof(Settings.CurrentProjectID), -1);
            // A saved empty text reads back empty instead of taking its default, because defaults
            // apply only to keys that were never saved.
            return new Settings
            {
                UserName = Preferences.Get(nameof(Settings.UserName), ""),
                Password = Preferences.Get(nameof(Settings.Password), ""),
                MobileID = Preferences.Get(nameof(Settings.MobileID), ""),
                WebServiceUri = Preferences.Get(nameof(Settings.WebServiceUri), ""),
                WebServicePort = Preferences.Get(nameof(Settings.WebServicePort), 80),
                CurrentProjectID = projectID < 0 ? (int?)null : projectID,
                WeatherServiceUri = Preferences.Get(nameof(Settings.WeatherServiceUri), "http://api.apixu.com/v1/"),
                UpdateServiceUri = Preferences.Get(nameof(Settings.UpdateServiceUri), "http://www.vendor-site.example/update/")
            };
        }

        public static void SaveSettings(Settings settings)
        {
            Preferences.Set(nameof(Settings.UserName), settings.UserName ?? "");
            Preferences.Set(nameof(Settings.Password), settings.Password ?? "");
            Preferences.Set(nameof(Settings.MobileID), settings.MobileID ?? "");
            Preferences.Set(nameof(Settings.WebServiceUri), settings.WebServiceUri ?? "");
            Preferences.Set(nameof(Settings.WebServicePort), settings.WebServicePort);
            // Null becomes -1, the marker that LoadSettings turns back into null.
            Preferences.Set(nameof(Settings.CurrentProjectID), settings.CurrentProjectID ?? -1);
            Preferences.Set(nameof(Settings.WeatherServiceUri), settings.WeatherServiceUri ?? "");
            Preferences.Set(nameof(Settings.UpdateServiceUri), settings.UpdateServiceUri ?? "");
        }
    }
}
