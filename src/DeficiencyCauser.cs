/*
 * Holds one company's share of a deficiency, with its own status and deadline. DeficiencyID ties
 * the row to its Deficiency. Company and Status are objects kept only for display, while their IDs
 * are what gets stored.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace CMSMobile
{
    /// <summary>
    /// A company that caused a deficiency, with its own status and deadline.
    /// </summary>
    public class DeficiencyCauser : EditableDatabaseItem
    {
        private Company company;
        private int? companyID;
        private DeficiencyStatus status;
        private int? statusID;
        private DateTime? deadline;

        /// <summary>
        /// This is a plain property: changing it raises no PropertyChanged, unlike the other
        /// fields.
        /// </summary>
        public int DeficiencyID { get; set; }

        public int? CompanyID { get => companyID; set => SetProperty(ref companyID, value, nameof(CompanyID)); }

        [Ignore, JsonIgnore]
        public Company Company
        {
            get => company;
            set => SetReference(ref company, value, id => CompanyID = id, nameof(Company));
        }

        public int? StatusID { get => statusID; set => SetProperty(ref statusID, value, nameof(StatusID)); }

        [Ignore, JsonIgnore]
        public DeficiencyStatus Status
        {
            get => status;
            set => SetReference(ref status, value, id => StatusID = id, nameof(Status));
        }

        public DateTime? Deadline { get => deadline; set => SetProperty(ref deadline, value, nameof(Deadline)); }

        public override string ToString()
        {
            // Gives null while Company is unset, e.g. after loading, when only CompanyID is
            // restored.
            return Company?.Name;
        }
    }
}
