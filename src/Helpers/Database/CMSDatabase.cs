/*
 * Opens the app's SQLite database at the path supplied by the global tools and creates a table for
 * each entity type during construction, so reads made afterwards find their tables. Afterwards it
 * can return the name of a stored project or empty every table while keeping the tables
 * themselves.
 */
using SQLite;
using System.Linq;
using Xamarin.Forms;

namespace CMSMobile.Helpers.Database
{
    public class CMSDatabase : Database
    {
        public CMSDatabase() : base(Globals.Instance.Tools.DBPath)
        {
            // The base constructor has already opened the connection. Each CreateTable call
            // creates its table only if the table is missing.
            CreateTable<Modules>();
            CreateTable<Project>();
            CreateTable<WBSItem>();
            CreateTable<Machine>();
            CreateTable<DeficiencyStatus>();
            CreateTable<DeficiencyType>();
            CreateTable<DeficiencyCauser>();
            CreateTable<QCTrade>();
            CreateTable<QCPhase>();
            CreateTable<Company>();
            CreateTable<Employee>();
            CreateTable<Deficiency>();
            CreateTable<DailyReport>();
            CreateTable<Worker>();
            CreateTable<WorkItem>();
            CreateTable<MaterialDelivery>();
            CreateTable<MachineOperation>();
            CreateTable<Photo>();
            CreateTable<Drawing>();
            CreateTable<QCList>();
            CreateTable<QCItem>();
        }

        public string GetLocalProjectName()
        {
            // Loads every Project row under the shared lock. Returns null when none exist,
            // otherwise the first row's name.
            var localProjects = GetItems<Project>();
            if (!localProjects.Any())
            {
                return null;
            }

            return localProjects.First().Name;
        }

        public void ClearData()
        {
            // These DeleteAll calls bypass the base class lock, each running as its own statement.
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
