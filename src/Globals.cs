using System;
using CMSMobile.Helpers.Tools;

namespace CMSMobile
{
    /// <summary>
    /// The app-wide state: the loaded project data, the settings and the platform's tools.
    /// </summary>
    public class Globals
    {
        public static Globals Instance { get; } = new Globals();

        /// <summary>
        /// The oldest web API version this app works with
        /// </summary>
        public static Version MinimumWebAPI { get; } = new Version(1, 0, 0);

        private Globals()
        {
            Data = new Data();
            Settings = new Settings();
        }

        public Data Data { get; set; }

        public Settings Settings { get; set; }

        public ITools Tools { get; set; }
    }
}
