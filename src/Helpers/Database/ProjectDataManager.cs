/*
 * Copies a whole project's data between an in-memory Data object and the local CMSDatabase,
 * reporting progress through three events. SaveData wipes the store and then inserts the module
 * flags, the lookup tables, companies with their employees, and each report, list and deficiency
 * followed by its child rows, ending with the project. LoadData reads the same tables back so that
 * lookups are loaded before the records that point to them, rebuilds the WBS tree, and attaches
 * resolved objects by ID. ClearFiles deletes the cached photo and drawing files for the data held
 * in Globals before clearing the store. SaveData and LoadData raise ProgressStart, then Progress
 * with a percentage and localized text, then ProgressEnd.
 */
using CMSMobile.Helpers.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CMSMobile.Helpers.Database
{
	/// <summary>
	/// Provides methods for managing mobile project data
	/// </summary>
	public class ProjectDataManager
	{
		/// <summary>
		/// Each manager creates its own database instance in the constructor, and all reads, writes
		/// and clears go through it.
		/// </summary>
		private readonly CMSDatabase db;

		/// <summary>
		/// Occurs when the progress has started
		/// </summary>
		public event EventHandler ProgressStart;

		/// <summary>
		/// Occurs when the progress has ended
		/// </summary>
		public event EventHandler ProgressEnd;

		/// <summary>
		/// Occurs when progress state is changed
		/// </summary>
		public event EventHandler<ProgressEventArgs> Progress;

		public ProjectDataManager()
		{
			this.db = new CMSDatabase();
		}

		/// <summary>
		/// Saves the specified data
		/// </summary>
		public void SaveData(Data data)
		{
			// The store is cleared first so the save replaces the stored project instead of adding
			// to it.
			OnProgressStart();
			this.db.ClearData();

			// The flags for which optional modules were loaded are stored as one Modules row,
			// which LoadData reads back with FirstOrDefault.
			this.db.InsertItem(this.GetModules(data));

			OnProgress(0, Localize.GetString("SavingWBS"));
			// WBS items are inserted one row each; LoadData later rebuilds the parent and child
			// links from each row's ParentID.
			foreach (var wbsItem in data.GetAllWBSItems())
			{
				this.db.InsertItem(wbsItem);
			}

			foreach (var machine in data.Machines)
			{
				this.db.InsertItem(machine);
			}

			OnProgress(10, Localize.GetString("SavingProjectData"));
			foreach (var item in data.DeficiencyStatuses)
			{
				this.db.InsertItem(item);
			}

			OnProgress(15, Localize.GetString("SavingProjectData"));
			foreach (var item in data.DeficiencyTypes)
			{
				this.db.InsertItem(item);
			}

			OnProgress(20, Localize.GetString("SavingProjectData"));
			foreach (var item in data.QCPhases)
			{
				this.db.InsertItem(item);
			}

			OnProgress(30, Localize.GetString("SavingProjectData"));
			foreach (var item in data.QCTrades)
			{
				this.db.InsertItem(item);
			}

			OnProgress(40, Localize.GetString("SavingProjectData"));
			foreach (var company in data.Companies)
			{
				this.db.InsertItem(company);

				// A company's Employees may be null and is then skipped, but the child collections
				// of reports, QC lists and deficiencies below are enumerated without such a check,
				// so they must be set.
				if (company.Employees != null)
				{
					foreach (var employee in company.Employees)
					{
						this.db.InsertItem(employee);
					}
				}
			}

			
			// Each daily report is written right before its workers, work items, machine
			// operations and deliveries.
			OnProgress(50, Localize.GetString("SavingDailyReports"));
			foreach (var item in data.DailyReports)
			{
				this.db.InsertItem(item);

				foreach(var worker in item.Workers)
				{
					this.db.InsertItem(worker);
				}

				foreach(var workItem in item.WorkItems)
				{
					this.db.InsertItem(workItem);
				}

				foreach(var machineOperation in item.MachineOperations)
				{
					this.db.InsertItem(machineOperation);
				}

				foreach(var delivery in item.MaterialDeliveries)
				{
					this.db.InsertItem(delivery);
				}
			}

			OnProgress(60, Localize.GetString("SavingQCLists"));
			foreach (var item in data.QCLists)
			{
				this.db.InsertItem(item);

				foreach(var qcItem in item.QCItems)
				{
					this.db.InsertItem(qcItem);
				}
			}

			OnProgress(70, Localize.GetString("SavingDeficiencies"));
			foreach (var item in data.Deficiencies)
			{
				this.db.InsertItem(item);

				foreach(var causer in item.DeficiencyCausers)
				{
					this.db.Insert(causer);
				}
			}

			OnProgress(80, Localize.GetString("SavingPhotos"));
			foreach (var item in data.Photos)
			{
				this.db.InsertItem(item);
			}

			OnProgress(90, Localize.GetString("SavingDrawings"));
			foreach (var item in data.Drawings)
			{
				this.db.InsertItem(item);
			}

			// Progress reaches 100 before the project row is written, so listeners see completion
			// while this last insert is still running.
			OnProgress(100, Localize.GetString("SavingProjectData"));
			this.db.InsertItem(data.Project);

			OnProgressEnd();
		}

		/// <summary>
		/// Copies the five module-loaded flags from Data into a new Modules row; SetModules does
		/// the reverse on load.
		/// </summary>
		private Modules GetModules(Data data)
		{
			return new Modules()
			{
				DailyReports = data.DailyReportsLoaded,
				Deficiencies = data.DeficienciesLoaded,
				Photos = data.PhotosLoaded,
				Drawings = data.DrawingsLoaded,
				QCLists = data.QCListsLoaded
			};
		}

		/// <summary>
		/// Gets the local project name
		/// </summary>
		public string LocalProjectName => this.db.GetLocalProjectName();

		/// <summary>
		/// Loads the Data
		/// </summary>
		public Data LoadData()
		{
			OnProgressStart();
			var data = new Data();

			// Module flags are applied first; with no stored Modules row, the defaults of the new
			// Data object stay in place.
			SetModules(data, this.db.GetItems<Modules>().FirstOrDefault());

			OnProgress(0, Localize.GetString("LoadingProjectData"));
			// Project is null when no project row is stored.
			data.Project = this.db.GetItems<Project>().FirstOrDefault();

			OnProgress(10, Localize.GetString("LoadingWBS"));
			var wbsItems = this.db.GetItems<WBSItem>();
			data.WBSItems = new List<WBSItem>();

			// Items without a parent become roots. An item with a parent is attached to it
			// wherever it stands in the list; one whose parent is not stored is added neither
			// to the tree nor to the root list.
			foreach (var item in wbsItems)
			{
				if (item.ParentID != null)
				{
					// Each parent lookup scans the whole list, so with 100 items the tree build
					// makes up to 100 scans of 100 entries.
					var parentWbsItem = wbsItems.FirstOrDefault(x => x.ID == item.ParentID.Value);
					if (parentWbsItem != null)
					{
						parentWbsItem.Children.Add(item);
						item.Parent = parentWbsItem;
					}
				}
				else
				{
					data.WBSItems.Add(item);
				}
			}

			OnProgress(15, Localize.GetString("LoadingMachines"));
			data.Machines = this.db.GetItems<Machine>();

			OnProgress(20, Localize.GetString("LoadingDeficiencyStatuses"));
			data.DeficiencyStatuses = this.db.GetItems<DeficiencyStatus>();

			OnProgress(25, Localize.GetString("LoadingDeficiencyTypes"));
			data.DeficiencyTypes = this.db.GetItems<DeficiencyType>();

			OnProgress(30, Localize.GetString("LoadingQCPhases"));
			data.QCPhases = this.db.GetItems<QCPhase>();

			OnProgress(35, Localize.GetString("LoadingQCTrades"));
			data.QCTrades = this.db.GetItems<QCTrade>();

			OnProgress(40, Localize.GetString("LoadingCompanies"));
			data.Companies = this.db.GetItems<Company>();

			OnProgress(50, Localize.GetString("LoadingEmployees"));
			foreach (Company company in data.Companies)
			{
				// Employees are fetched with one query per company, filtered by CompanyID.
				company.Employees = this.db.GetItems<Employee>(x => x.CompanyID == company.ID);

				foreach (var employee in company.Employees)
				{
					// Every loaded employee is also gathered into data.Employees, so only
					// employees of stored companies end up there, in company order.
					data.Employees.Add(employee);
				}
			}

			OnProgress(60, Localize.GetString("LoadingDailyReports"));
			data.DailyReports = this.db.GetItems<DailyReport>();
			foreach (var dailyReport in data.DailyReports)
			{
				// Each report gets four filtered queries, one for each child type, matched on
				// DailyReportID.
				dailyReport.Workers = this.db.GetItems<Worker>(x => x.DailyReportID == dailyReport.ID);
				dailyReport.WorkItems = this.db.GetItems<WorkItem>(x => x.DailyReportID == dailyReport.ID);
				dailyReport.MachineOperations = this.db.GetItems<MachineOperation>(x => x.DailyReportID == dailyReport.ID);
				dailyReport.MaterialDeliveries = this.db.GetItems<MaterialDelivery>(x => x.DailyReportID == dailyReport.ID);
			}

			// References are resolved in a second pass, after companies, machines and the WBS tree
			// are loaded above; rewriting DailyReportID with the report's ID keeps the value the
			// query filtered on.
			foreach (DailyReport dailyReport in data.DailyReports)
			{
				foreach (var worker in dailyReport.Workers)
				{
					worker.Company = data.FindCompany(worker.CompanyID);
					worker.DailyReportID = dailyReport.ID;
				}

				foreach(var workItem in dailyReport.WorkItems)
				{
					workItem.Company = data.FindCompany(workItem.CompanyID);
					workItem.WBSItem = data.FindWBSItem(workItem.WBSItemID);
					workItem.DailyReportID = dailyReport.ID;
				}

				foreach(var machineOperation in dailyReport.MachineOperations)
				{
					machineOperation.Company = data.FindCompany(machineOperation.CompanyID);
					machineOperation.Machine = data.FindMachine(machineOperation.MachineID);
					machineOperation.DailyReportID = dailyReport.ID;
				}
				
				foreach(var delivery in dailyReport.MaterialDeliveries)
				{
					delivery.Company = data.FindCompany(delivery.CompanyID);
					delivery.DailyReportID = dailyReport.ID;
				}
			}
			
			OnProgress(70, Localize.GetString("LoadingQCLists"));
			data.QCLists = this.db.GetItems<QCList>();
			foreach (var qcList in data.QCLists)
			{
				// QC items are fetched per list by QCListID before any phase, trade or WBS
				// reference is resolved.
				qcList.QCItems = this.db.GetItems<QCItem>(x => x.QCListID == qcList.ID);
			}

			foreach (QCList qcList in data.QCLists)
			{
				// Phases and trades were loaded earlier in this method, so these lookups can find
				// them.
				qcList.QCPhase = data.FindQCPhase(qcList.QCPhaseID);
				qcList.QCTrade = data.FindQCTrade(qcList.QCTradeID);

				foreach (QCItem qcItem in qcList.QCItems)
				{
					qcItem.WBSItem = data.FindWBSItem(qcItem.WBSItemID);
					qcItem.QCListID = qcList.ID;
				}
			}
			
			OnProgress(80, Localize.GetString("LoadingDeficiencies"));
			data.Deficiencies = this.db.GetItems<Deficiency>();
			foreach (var deficiency in data.Deficiencies)
			{
				// Status and type lookups depend on the deficiency statuses and types loaded near
				// the start of this method.
				deficiency.WBSItem = data.FindWBSItem(deficiency.WBSItemID);
				deficiency.Status = data.FindDeficiencyStatus(deficiency.StatusID);
				deficiency.DeficiencyType = data.FindDeficiencyType(deficiency.DeficiencyTypeID);
				deficiency.DeficiencyCausers = this.db.GetItems<DeficiencyCauser>(x => x.DeficiencyID == deficiency.ID);
			}

			// Causers are resolved only after every deficiency has its causer list, using the
			// companies and statuses already loaded.
			foreach (Deficiency deficiency in data.Deficiencies)
			{
				foreach (DeficiencyCauser causer in deficiency.DeficiencyCausers)
				{
					causer.Company = data.FindCompany(causer.CompanyID);
					causer.Status = data.FindDeficiencyStatus(causer.StatusID);
				}
			}

			OnProgress(90, Localize.GetString("LoadingPhotos"));
			data.Photos = this.db.GetItems<Photo>();
			foreach (var photo in data.Photos)
			{
				photo.WBSItem = data.FindWBSItem(photo.WBSItemID);
				// The photographer is looked up among the employees gathered from companies
				// earlier in this method.
				photo.PhotoTakenBy = data.FindEmployee(photo.PhotoTakenByID);
			}
			
			OnProgress(100, Localize.GetString("LoadingDrawings"));
			// Drawings are loaded as stored, with no references resolved.
			data.Drawings = this.db.GetItems<Drawing>();

			OnProgressEnd();
			return data;
		}

		private static void SetModules(Data data, Modules modules)
		{
			// A missing Modules row leaves the flags as new Data() set them.
			if (modules == null)
			{
				// Default, appl. has been updated since last login
				return;
			}
			data.DailyReportsLoaded = modules.DailyReports;
			data.DeficienciesLoaded = modules.Deficiencies;
			data.PhotosLoaded = modules.Photos;
			data.DrawingsLoaded = modules.Drawings;
			data.QCListsLoaded = modules.QCLists;
		}

		/// <summary>
		/// Clears data for the current user
		/// </summary>
		public void ClearData()
		{
			// Only the database is cleared; cached files stay on disk, unlike ClearFiles.
			this.db.ClearData();
		}

		/// <summary>
		/// Clears the file cache for the current user
		/// </summary>
		public void ClearFiles()
		{
			// When no data is held in Globals, no files are touched and only the database is
			// cleared.
			Data data = Globals.Instance.Data;
			if (data != null)
			{
				foreach (Photo photo in data.Photos)
				{
					if (photo.GUID != null)
					{
						// A photo's cached file is named by its GUID under Settings.FilePath, and
						// it is deleted only when it exists; photos without a GUID are skipped.
						if (Globals.Instance.Tools.FileExists(Settings.FilePath + photo.GUID.Value.ToString()))
						{
							Globals.Instance.Tools.DeleteFile(Settings.FilePath + photo.GUID.ToString());
						}
					}
				}

				foreach (Drawing drawing in data.Drawings)
				{
					// A drawing is considered only when it has a GUID, but its cached file is
					// located by FileName under Settings.FilePath.
					if (drawing.GUID != null)
					{
						if (Globals.Instance.Tools.FileExists(Settings.FilePath + drawing.FileName))
						{
							Globals.Instance.Tools.DeleteFile(Settings.FilePath + drawing.FileName);
						}
					}
				}
			}
			
			// The store is cleared after the files so the loops above still see the current data.
			db.ClearData();
		}

		/// <summary>
		/// Raises the event <see cref="E:ProgressStart"/>
		/// </summary>
		protected void OnProgressStart() => ProgressStart?.Invoke(this, EventArgs.Empty);

		/// <summary>
		/// Raises the event <see cref="E:ProgressEnd"/>
		/// </summary>
		protected void OnProgressEnd() => ProgressEnd?.Invoke(this, EventArgs.Empty);

		/// <summary>
		/// Raises the event <see cref="E:Progress"/>
		/// </summary>
		protected void OnProgress(double value, string text) => Progress?.Invoke(this, new ProgressEventArgs(value, text));
	}
}
