/*
 * One daily report line of machine hours. The Machine object is neither stored in SQLite nor sent
 * as JSON; only MachineID is. Setting Machine gives SetReference the callback that writes
 * MachineID.
 */
using Newtonsoft.Json;
using SQLite;

namespace CMSMobile
{
    /// <summary>
    /// Hours that machines of one company ran on a daily report.
    /// </summary>
    public class MachineOperation : DailyReportItem
    {
        private double? hours;
        private int? number;
        private Machine machine;
        private int? machineID;

        public double? Hours { get => hours; set => SetProperty(ref hours, value, nameof(Hours)); }

        public int? Number { get => number; set => SetProperty(ref number, value, nameof(Number)); }

        public int? MachineID { get => machineID; set => SetProperty(ref machineID, value, nameof(MachineID)); }

        [Ignore, JsonIgnore]
        public Machine Machine
        {
            get => machine;
            set => SetReference(ref machine, value, id => MachineID = id, nameof(Machine));
        }
    }
}
