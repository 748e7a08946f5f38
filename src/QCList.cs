/*
 * Holds a QC list record with a name, an optional check date, a phase and a trade; IsMatrix
 * chooses which editor opens it. Phase and trade are each held twice: as an object kept out of the
 * table and the JSON, and as a stored ID that SetReference keeps in step through its callback.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite;

namespace CMSMobile
{
    /// <summary>
    /// A quality control list of a phase and trade; a pivot table when IsMatrix is set.
    /// </summary>
    public class QCList : EditableDatabaseItem
    {
        private string name;
        private DateTime? checkedOn;
        private bool isMatrix;
        private QCPhase qcPhase;
        private int? qcPhaseID;
        private QCTrade qcTrade;
        private int? qcTradeID;

        public QCList()
        {
            // Starts empty so code can add checks to a new list without a null test.
            QCItems = new List<QCItem>();
        }

        public string Name { get => name; set => SetProperty(ref name, value, nameof(Name)); }

        public DateTime? CheckedOn { get => checkedOn; set => SetProperty(ref checkedOn, value, nameof(CheckedOn)); }

        public bool IsMatrix { get => isMatrix; set => SetProperty(ref isMatrix, value, nameof(IsMatrix)); }

        public int? QCPhaseID { get => qcPhaseID; set => SetProperty(ref qcPhaseID, value, nameof(QCPhaseID)); }

        [Ignore, JsonIgnore]
        public QCPhase QCPhase
        {
            get => qcPhase;
            set => SetReference(ref qcPhase, value, id => QCPhaseID = id, nameof(QCPhase));
        }

        public int? QCTradeID { get => qcTradeID; set => SetProperty(ref qcTradeID, value, nameof(QCTradeID)); }

        [Ignore, JsonIgnore]
        public QCTrade QCTrade
        {
            get => qcTrade;
            set => SetReference(ref qcTrade, value, id => QCTradeID = id, nameof(QCTrade));
        }

        /// <summary>
        /// Stored in their own table, keyed by QCListID
        /// </summary>
        [Ignore]
        public List<QCItem> QCItems { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
