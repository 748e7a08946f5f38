/*
 * Holds a deficiency found on site. Its status, type and WBS item are each kept twice: as an
 * object, marked to be skipped by SQLite and JSON, and as a nullable ID, which is what gets stored
 * and uploaded. Setting an object through SetReference writes the matching ID and raises
 * PropertyChanged. The causing companies are a separate list, kept out of this row's table.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;

namespace CMSMobile
{
    /// <summary>
    /// A deficiency found on site, with the companies that caused it.
    /// </summary>
    public class Deficiency : EditablePhotosItem
    {
        private string description;
        private string location;
        private DateTime? deadline;
        private DateTime? statusDate;
        private DeficiencyStatus status;
        private int? statusID;
        private DeficiencyType deficiencyType;
        private int? deficiencyTypeID;
        private WBSItem wbsItem;
        private int? wbsItemID;

        public Deficiency()
        {
            // Starts empty so causers can be added at once, though the public setter can still set
            // null.
            DeficiencyCausers = new List<DeficiencyCauser>();
        }

        public string Description { get => description; set => SetProperty(ref description, value, nameof(Description)); }

        public string Location { get => location; set => SetProperty(ref location, value, nameof(Location)); }

        public DateTime? Deadline { get => deadline; set => SetProperty(ref deadline, value, nameof(Deadline)); }

        public DateTime? StatusDate { get => statusDate; set => SetProperty(ref statusDate, value, nameof(StatusDate)); }

        public int? StatusID { get => statusID; set => SetProperty(ref statusID, value, nameof(StatusID)); }

        /// <summary>
        /// After loading from storage or JSON only StatusID is filled; Status stays null until
        /// something assigns it.
        /// </summary>
        [Ignore, JsonIgnore]
        public DeficiencyStatus Status
        {
            get => status;
            // Setting a status whose ID is 3 makes StatusID 3; setting null makes StatusID null as
            // well.
            set => SetReference(ref status, value, id => StatusID = id, nameof(Status));
        }

        public int? DeficiencyTypeID { get => deficiencyTypeID; set => SetProperty(ref deficiencyTypeID, value, nameof(DeficiencyTypeID)); }

        [Ignore, JsonIgnore]
        public DeficiencyType DeficiencyType
        {
            get => deficiencyType;
            // Unlike SetProperty, SetReference raises PropertyChanged even when the same type is
            // set again.
            set => SetReference(ref deficiencyType, value, id => DeficiencyTypeID = id, nameof(DeficiencyType));
        }

        public int? WBSItemID { get => wbsItemID; set => SetProperty(ref wbsItemID, value, nameof(WBSItemID)); }

        [Ignore, JsonIgnore]
        public WBSItem WBSItem
        {
            get => wbsItem;
            set => SetReference(ref wbsItem, value, id => WBSItemID = id, nameof(WBSItem));
        }

        /// <summary>
        /// Stored in their own table, keyed by DeficiencyID
        /// </summary>
        [Ignore]
        public List<DeficiencyCauser> DeficiencyCausers { get; set; }

        public override string ToString()
        {
            // A picker shows this text through PickerItem, so a deficiency without a description
            // shows an empty name.
            return Description;
        }
    }
}
