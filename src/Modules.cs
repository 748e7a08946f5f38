namespace CMSMobile
{
    /// <summary>
    /// Which parts of the project were loaded, stored with the local copy.
    /// </summary>
    public class Modules : DatabaseItem
    {
        public bool DailyReports { get; set; }

        public bool Deficiencies { get; set; }

        public bool Photos { get; set; }

        public bool Drawings { get; set; }

        public bool QCLists { get; set; }
    }
}
