using CMSMobile.Helpers.Database;
using SQLite;
using System.Linq;
using Xamarin.Forms;

namespace CMSMobile.Helpers.Database
{
    /// <summary>
    /// Opening the app database creates every table it uses, so each entity type must be listed
    /// here before any other method touches it.
    /// </summary>
    public class CMSDatabase : Database
    {
        private const SQLite.CreateFlags CreateFlagsNoParameter = SQLite.CreateFlags.None;

        public CMSDatabase() : base(Globals.Instance.Tools.DBPath)
        {
            // CreateTable leaves an existing table and its rows in place, so building this class
            // on every launch does not lose stored data.
            CreateTable<Modules>(CreateFlagsNoParameter);
            CreateTable<Project>(CreateFlagsNoParameter);
            CreateTable<WBSItem>(CreateFlagsNoParameter);
            CreateTable<Machine>(CreateFlagsNoParameter);
            CreateTable<DeficiencyStatus>(CreateFlagsNoParameter);
            CreateTable<DeficiencyType>(CreateFlagsNoParameter);
            CreateTable<DeficiencyCauser>(CreateFlagsNoParameter);
            CreateTable<QCTrade>(CreateFlagsNoParameter);
            CreateTable<QCPhase>(CreateFlagsNoParameter);
            CreateTable<Company>(CreateFlagsNoParameter);
            CreateTable<Employee>(CreateFlagsNoParameter);
            CreateTable<Deficiency>(CreateFlagsNoParameter);
            CreateTable<DailyReport>(CreateFlagsNoParameter);
            CreateTable<Worker>(CreateFlagsNoParameter);
            CreateTable<WorkItem>(CreateFlagsNoParameter);
            CreateTable<MaterialDelivery>(CreateFlagsNoParameter);
            CreateTable<MachineOperation>(CreateFlagsNoParameter);
            CreateTable<Photo>(CreateFlagsNoParameter);
            CreateTable<Drawing>(CreateFlagsNoParameter);
            CreateTable<QCList>(CreateFlagsNoParameter);
            CreateTable<QCItem>(CreateFlagsNoParameter);
        }

        public string GetLocalProjectName()
        {
            // Loads every stored project only to read the first one, so the name comes from
            // whichever row the table returns first.
            var localProjects = GetItems<Project>();
            if (!localProjects.Any())
            {
                // An empty project table gives null, not an empty string, so callers must check
                // for null.
                return null;
            }

            return localProjects.First().Name;
        }

        /// <summary>
        /// Removes rows but keeps the tables, so the connection can be used again right away
        /// without recreating them.
        /// </summary>
        public void ClearData()
        {
            DeleteAll<Modules>();
            DeleteAll<Project>();
            DeleteAll<WBSItem>();
            DeleteAll<Machine>();
            DeleteAll<DeficiencyStatus>();
            DeleteAll<DeficiencyType>();
            DeleteAll<DeficiencyCauser>();
            DeleteAll<QCPhase>();
            DeleteAll<QCTrade>();
            DeleteAll<Company>();
            DeleteAll<Employee>();
            DeleteAll<Deficiency>();
            DeleteAll<DailyReport>();
            DeleteAll<Worker>();
            DeleteAll<WorkItem>();
            DeleteAll<MaterialDelivery>();
            DeleteAll<MachineOperation>();
            DeleteAll<Photo>();
            DeleteAll<Drawing>();
            DeleteAll<QCItem>();
            DeleteAll<QCList>();
        }
    }
}
