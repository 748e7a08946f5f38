/*
 * Records the work one company did on a daily report: a description, a free-text location and an
 * optional WBS item.
 */
using Newtonsoft.Json;
using SQLite;

namespace CMSMobile
{
    /// <summary>
    /// Work done by one company on a daily report.
    /// </summary>
    public class WorkItem : DailyReportItem
    {
        private string description;
        private string location;
        private WBSItem wbsItem;
        private int? wbsItemID;

        public string Description { get => description; set => SetProperty(ref description, value, nameof(Description)); }

        public string Location { get => location; set => SetProperty(ref location, value, nameof(Location)); }

        public int? WBSItemID { get => wbsItemID; set => SetProperty(ref wbsItemID, value, nameof(WBSItemID)); }

        /// <summary>
        /// Not stored or serialized itself. SetReference writes the item's ID into WBSItemID
        /// through the callback, and that ID is what is kept.
        /// </summary>
        [Ignore, JsonIgnore]
        public WBSItem WBSItem
        {
            get => wbsItem;
            set => SetReference(ref wbsItem, value, id => WBSItemID = id, nameof(WBSItem));
        }
    }
}
