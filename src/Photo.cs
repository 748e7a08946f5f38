/*
 * A project photo kept in SQLite and sent as JSON with plain ID fields. The Employee and WBSItem
 * objects are left out of both. Setting either object gives SetReference a callback that writes
 * its ID. GUID and CRC have plain setters, unlike the editable fields, which go through
 * SetProperty.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace CMSMobile
{
    /// <summary>
    /// A photo of the project; its picture is the file named by GUID in the file folder.
    /// </summary>
    public class Photo : EditableDatabaseItem
    {
        private string description;
        private string headline;
        private string location;
        private DateTime? photoTaken;
        private Employee photoTakenBy;
        private int? photoTakenByID;
        private WBSItem wbsItem;
        private int? wbsItemID;

        /// <summary>
        /// Changing it points the photo at a different picture file.
        /// </summary>
        public Guid? GUID { get; set; }

        /// <summary>
        /// CRC32 of the picture file on the server
        /// </summary>
        public uint? CRC { get; set; }

        public string Description { get => description; set => SetProperty(ref description, value, nameof(Description)); }

        public string Headline { get => headline; set => SetProperty(ref headline, value, nameof(Headline)); }

        public string Location { get => location; set => SetProperty(ref location, value, nameof(Location)); }

        public DateTime? PhotoTaken { get => photoTaken; set => SetProperty(ref photoTaken, value, nameof(PhotoTaken)); }

        public int? PhotoTakenByID { get => photoTakenByID; set => SetProperty(ref photoTakenByID, value, nameof(PhotoTakenByID)); }

        [Ignore, JsonIgnore]
        public Employee PhotoTakenBy
        {
            get => photoTakenBy;
            set => SetReference(ref photoTakenBy, value, id => PhotoTakenByID = id, nameof(PhotoTakenBy));
        }

        public int? WBSItemID { get => wbsItemID; set => SetProperty(ref wbsItemID, value, nameof(WBSItemID)); }

        [Ignore, JsonIgnore]
        public WBSItem WBSItem
        {
            get => wbsItem;
            set => SetReference(ref wbsItem, value, id => WBSItemID = id, nameof(WBSItem));
        }

        public override string ToString()
        {
            // A photo without a headline shows its GUID as text; with neither, it gives null.
            return Headline ?? GUID?.ToString();
        }
    }
}
