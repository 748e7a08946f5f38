using System;

namespace CMSMobile
{
    /// <summary>
    /// A drawing of the project; its file is stored under FileName in the file folder.
    /// </summary>
    public class Drawing : DatabaseItem
    {
        public Guid? GUID { get; set; }

        /// <summary>
        /// CRC32 of the drawing file on the server
        /// </summary>
        public uint? CRC { get; set; }

        public string FileName { get; set; }

        public string Number { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Name of the WBS item the drawing shows
        /// </summary>
        public string WBSItem { get; set; }

        public DateTime? DateDrawn { get; set; }

        public string DrawingKind { get; set; }

        public string DrawingType { get; set; }

        public string DesignPhase { get; set; }

        public string DesignState { get; set; }
    }
}
