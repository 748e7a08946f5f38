/*
 * Records one check of a QC list, kept in its own table and linked to its list by QCListID, with a
 * pass flag, notes and an optional WBS item. Each property write goes through the base class's
 * SetProperty with the property's own name.
 */
using Newtonsoft.Json;
using SQLite;

namespace CMSMobile
{
    /// <summary>
    /// One check of a QC list at a location.
    /// </summary>
    public class QCItem : EditablePhotosItem
    {
        private string check;
        private string category;
        private string acceptanceCriteria;
        private string comments;
        private bool checkOK;
        private string location;
        private WBSItem wbsItem;
        private int? wbsItemID;

        public int QCListID { get; set; }

        public string Check { get => check; set => SetProperty(ref check, value, nameof(Check)); }

        public string Category { get => category; set => SetProperty(ref category, value, nameof(Category)); }

        public string AcceptanceCriteria { get => acceptanceCriteria; set => SetProperty(ref acceptanceCriteria, value, nameof(AcceptanceCriteria)); }

        public string Comments { get => comments; set => SetProperty(ref comments, value, nameof(Comments)); }

        /// <summary>
        /// Whether the check passed
        /// </summary>
        public bool CheckOK { get => checkOK; set => SetProperty(ref checkOK, value, nameof(CheckOK)); }

        public string Location { get => location; set => SetProperty(ref location, value, nameof(Location)); }

        public int? WBSItemID { get => wbsItemID; set => SetProperty(ref wbsItemID, value, nameof(WBSItemID)); }

        /// <summary>
        /// Kept out of both the SQLite table and the JSON, so only WBSItemID is stored.
        /// SetReference is handed a callback that writes the item's ID into WBSItemID.
        /// </summary>
        [Ignore, JsonIgnore]
        public WBSItem WBSItem
        {
            get => wbsItem;
            set => SetReference(ref wbsItem, value, id => WBSItemID = id, nameof(WBSItem));
        }

        public override string ToString()
        {
            return Check;
        }
    }
}
