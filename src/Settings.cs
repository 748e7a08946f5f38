namespace CMSMobile
{
    /// <summary>
    /// The user's settings, kept by SettingsManager.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Folder of the photo and drawing files, as the platform's tools give it
        /// </summary>
        public static string FilePath => Globals.Instance.Tools?.FilePath;

        public string UserName { get; set; }

        public string Password { get; set; }

        public string MobileID { get; set; }

        public string WebServiceUri { get; set; }

        public int WebServicePort { get; set; }

        public int? CurrentProjectID { get; set; }

        /// <summary>
        /// Address of the weather service that APIXUWeatherAPI asks
        /// </summary>
        public string WeatherServiceUri { get; set; }

        /// <summary>
        /// Address of the update service: its "version" and the update file lie under it
        /// </summary>
        public string UpdateServiceUri { get; set; }
    }
}
