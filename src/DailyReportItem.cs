using Newtonsoft.Json;
using SQLite;

namespace CMSMobile
{
    /// <summary>
    /// Base of a daily report's rows: the report they belong to and the company they name.
    /// </summary>
    public abstract class DailyReportItem : EditableDatabaseItem
    {
        private Company company;
        private int? companyID;

        public int DailyReportID { get; set; }

        public int? CompanyID
        {
            get => companyID;
            set => SetProperty(ref companyID, value, nameof(CompanyID));
        }

        [Ignore, JsonIgnore]
        public Company Company
        {
            get => company;
            set => SetReference(ref company, value, id => CompanyID = id, nameof(Company));
        }
    }
}
