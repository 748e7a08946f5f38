using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;

namespace CMSMobile
{
    /// <summary>
    /// An item of the project's work breakdown structure; the tree is kept through Parent and
    /// Children, and stored through ParentID.
    /// </summary>
    public class WBSItem : EditableDatabaseItem, IOption
    {
        private string name;
        private WBSItem parent;
        private int? parentID;

        public WBSItem()
        {
            Children = new List<WBSItem>();
        }

        /// <summary>
        /// The parent's ID; read from Parent while one is set, so a parent's new server ID
        /// reaches its children
        /// </summary>
        public int? ParentID
        {
            get => parent != null ? parent.ID : parentID;
            set => parentID = value;
        }

        [Ignore, JsonIgnore]
        public WBSItem Parent
        {
            get => parent;
            set
            {
                parent = value;
                parentID = value?.ID;
            }
        }

        [Ignore, JsonIgnore]
        public List<WBSItem> Children { get; set; }

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value, nameof(Name));
        }

        /// <summary>
        /// The names from the root down to this item, e.g. "Building A / Floor 2"
        /// </summary>
        [JsonIgnore]
        public string FullName => Parent == null ? Name : Parent.FullName + " / " + Name;

        public override string ToString()
        {
            return FullName;
        }
    }
}
