/*
 * Holds one company's head count on a daily report, split into eight staff groups. Each group is
 * written through SetProperty, so a bound page sees the change.
 */
namespace CMSMobile
{
    /// <summary>
    /// The head count of one company on a daily report.
    /// </summary>
    public class Worker : DailyReportItem
    {
        /// <summary>
        /// The counts are nullable, so a group with no value stays null and is told apart from a
        /// count of zero.
        /// </summary>
        private int? craftsmen;
        private int? foremen;
        private int? helpers;
        private int? machinists;
        private int? others;
        private int? siteManagers;
        private int? supervisors;
        private int? workers;

        public int? Craftsmen { get => craftsmen; set => SetProperty(ref craftsmen, value, nameof(Craftsmen)); }

        public int? Foremen { get => foremen; set => SetProperty(ref foremen, value, nameof(Foremen)); }

        public int? Helpers { get => helpers; set => SetProperty(ref helpers, value, nameof(Helpers)); }

        public int? Machinists { get => machinists; set => SetProperty(ref machinists, value, nameof(Machinists)); }

        public int? Others { get => others; set => SetProperty(ref others, value, nameof(Others)); }

        public int? SiteManagers { get => siteManagers; set => SetProperty(ref siteManagers, value, nameof(SiteManagers)); }

        public int? Supervisors { get => supervisors; set => SetProperty(ref supervisors, value, nameof(Supervisors)); }

        public int? Workers { get => workers; set => SetProperty(ref workers, value, nameof(Workers)); }
    }
}
