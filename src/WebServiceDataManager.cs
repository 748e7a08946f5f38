/*
 * Moves a project's data between the mobile client and a web API through a CMSWebAPIProvider.
 * LoadProjectData downloads lists into the shared Globals data and links their ID references to
 * loaded objects. It also fetches the photo and drawing files whose local CRC32 is missing or
 * differs. SaveProjectData sends every Added, Modified or Deleted item back through the generic
 * UploadData, AddItem, UpdateItem and DeleteItem methods, rewriting local IDs to server IDs along
 * the way. LoadBasicData should run before LoadProjectData, since it records the former project
 * that decides whether the temp path is cleared. A HasError flag, set when a list download or
 * photo upload fails, makes later file transfers and uploads skip their work.
 */
using CMSMobile.Helpers.Tools;
using CMSMobile.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace CMSMobile
{
    /// <summary>
    /// The error flag, the message buffer and the former project live on the instance, so
    /// LoadBasicData, LoadProjectData and SaveProjectData must be called on the same instance for
    /// them to carry over between calls.
    /// </summary>
    public class WebServiceDataManager
    {
        /// <summary>
        /// Makes the list downloads and the create, update and delete requests, and supplies the
        /// URLs and headers for the file transfers made here.
        /// </summary>
        private readonly CMSWebAPIProvider provider;
        /// <summary>
        /// While true, OnMessage stores each message in errors instead of raising Message; only
        /// StartAggregateMessages and StopAggregateMessages change it.
        /// </summary>
        private bool aggregateMessages;
        /// <summary>
        /// The project that was current before the last LoadBasicData call. It stays null until
        /// that method runs, and while it is null LoadProjectData never clears the temp path.
        /// </summary>
        private int? formerProjectID;

        /// <summary>
        /// Raised at the start of LoadProjectData and of a SaveProjectData that has changes to
        /// send; ProgressEnd marks their end, and Progress carries a percentage and a localized
        /// text in between.
        /// </summary>
        public event EventHandler ProgressStart;

        public event EventHandler ProgressEnd;

        public event EventHandler<ProgressEventArgs> Progress;

        /// <summary>
        /// Raised at once for each message while aggregation is off, and once with the combined
        /// summary when aggregation stops.
        /// </summary>
        public event EventHandler<MessageEventArgs> Message;

        /// <summary>
        /// Maps each message text to how often it occurred while aggregating;
        /// StartAggregateMessages clears it and StopAggregateMessages reads it into one message.
        /// </summary>
        private readonly Dictionary<string, int> errors = new Dictionary<string, int>();

        public WebServiceDataManager()
        {
            this.provider = new CMSWebAPIProvider();
        }

        #region Public

        /// <summary>
        /// Only DownloadData and UploadPhoto failures set this to true, and ResetError sets it back
        /// to false. While it is true, DownloadPhoto, DownloadDrawing, UploadPhoto and UploadData
        /// return without doing anything.
        /// </summary>
        public bool HasError { get; private set; }

        /// <summary>
        /// Does not reset HasError, so a failure here stays set until a method that calls
        /// ResetError runs.
        /// </summary>
        public Version GetAPIVersion()
        {
            return this.DownloadData<Version>("general", "APIVersion");
        }

        public List<Project> GetProjects()
        {
            this.ResetError();
            // Returns null if the request fails, after the error has been raised as a message.
            return this.DownloadData<List<Project>>("general", "projects");
        }

        /// <summary>
        /// Returns a new Data that holds only the drawing kinds, not the shared Globals data.
        /// </summary>
        public Data LoadBasicData(int projectID)
        {
            Data data = new Data();
            // Records the selected project before any download, so that the following requests use
            // it, and keeps it for later runs. The former one is kept for the project switch check
            // in LoadProjectData.
            this.formerProjectID = Globals.Instance.Settings.CurrentProjectID;
            Globals.Instance.Settings.CurrentProjectID = projectID;
            SettingsManager.SaveSettings(Globals.Instance.Settings);

            // Does not reset HasError; if the request fails, the flag is set and the kinds stay
            // null.
            data.DrawingKinds = this.DownloadData<List<DrawingKind>>("drawings", "drawingkinds");

            return data;
        }

        /// <summary>
        /// Fills Globals.Instance.Data in place and returns false when any list download failed.
        /// The bool flags choose which groups are fetched, and the Only flags narrow a group to its
        /// recent, open or referenced subset.
        /// </summary>
        public bool LoadProjectData(int projectID, bool dailyReports, bool recentOnly, bool deficiencies, bool openOnly, bool photos, bool requiredOnly, bool qcLists, bool openQCListsOnly, bool drawings, int? drawingKindID)
        {
            Data data = Globals.Instance.Data;

            // When LoadBasicData switched to another project, the temp path is cleared before the
            // new data arrives.
            if (this.formerProjectID != null)
            {
                if (this.formerProjectID != projectID)
                {
                    Globals.Instance.Tools.ClearTempPath();
                }
            }

            // An error left from an earlier call must not make this load fail or block its file
            // downloads.
            this.ResetError();

            this.OnProgressStart();

            this.OnProgress(0, Localize.GetString("LoadingWBS"));
            // WBS items are loaded first because the deficiency, daily report, QC and photo
            // linking steps look them up with FindWBSItem.
            List<WBSItem> wbsItems = this.DownloadData<List<WBSItem>>("project", "wbsitems");
            if (wbsItems != null)
            {
                SetWBSItemData(data, wbsItems);
            }

            if (dailyReports)
            {
                this.OnProgress(5, Localize.GetString("LoadingMachines"));
                // Machines must be present before SetDailyReportData resolves the machine of each
                // machine operation.
                data.Machines = this.DownloadData<List<Machine>>("project", "machines");

                this.OnProgress(10, Localize.GetString("LoadingDeficiencyTypes"));
            }

            if (deficiencies)
            {
                data.DeficiencyTypes = this.DownloadData<List<DeficiencyType>>("general", "deficiencytypes");

                this.OnProgress(15, Localize.GetString("LoadingDeficiencyStatuses"));
                data.DeficiencyStatuses = this.DownloadData<List<DeficiencyStatus>>("general", "deficiencystatuses");
            }

            if (qcLists)
            {
                this.OnProgress(20, Localize.GetString("LoadingQCPhases"));
                data.QCPhases = this.DownloadData<List<QCPhase>>("general", "qcphases");

                this.OnProgress(25, Localize.GetString("LoadingQCTrades"));
                data.QCTrades = this.DownloadData<List<QCTrade>>("general", "qctrades");
            }

            this.OnProgress(30, Localize.GetString("LoadingCompanies"));
            // Companies come before employees, daily reports and deficiencies, because the linking
            // step of each of those looks companies up by ID.
            data.Companies = this.DownloadData<List<Company>>("project", "companies");

            this.OnProgress(40, Localize.GetString("LoadingEmployees"));
            data.Employees = this.DownloadData<List<Employee>>("project", "employees");
            // A null list means the download failed, so linking is skipped and the property stays
            // null.
            if (data.Employees != null)
            {
                this.OnProgress(45, Localize.GetString("LoadingEmployees"));
                // Besides linking, this fills each company's employee list. Employees must be in
                // place before GetPhotosData sets who took each photo.
                SetEmployeeData(data);
            }

            if (dailyReports)
            {
                this.OnProgress(50, Localize.GetString("LoadingDailyReports"));
                data.DailyReports = recentOnly ? this.DownloadData<List<DailyReport>>("dailyreports", "recentdailyreports") : this.DownloadData<List<DailyReport>>("dailyreports", "dailyreports");
                if (data.DailyReports != null)
                {
                    this.OnProgress(55, Localize.GetString("LoadingDailyReports"));
                    SetDailyReportData(data);
                }
            }

            if (deficiencies)
            {
                this.OnProgress(60, Localize.GetString("LoadingDeficiencies"));
                data.Deficiencies = openOnly ? this.DownloadData<List<Deficiency>>("deficiencies", "opendeficiencies") : this.DownloadData<List<Deficiency>>("deficiencies", "deficiencies");
                if (data.Deficiencies != null)
                {
                    this.OnProgress(65, Localize.GetString("LoadingDeficiencies"));
                    SetDeficiencyData(data);
                }
            }

            if (qcLists)
            {
                this.OnProgress(70, Localize.GetString("LoadingQCLists"));
                data.QCLists = openQCListsOnly ? this.DownloadData<List<QCList>>("qc", "openqclists") : this.DownloadData<List<QCList>>("qc", "qclists");
                if (data.QCLists != null)
                {
                    this.OnProgress(75, Localize.GetString("LoadingQCLists"));
                    SetQCListData(data);
                }
            }

            if (photos)
            {
                this.OnProgress(80, Localize.GetString("LoadingPhotos"));
                data.Photos = this.DownloadData<List<Photo>>("photos", "photos");

                // Keeps only photos whose IDs appear in a daily report, deficiency or QC item
                // loaded above. All other photos are removed before any file is fetched. A list
                // whose download failed holds no IDs.
                if (requiredOnly && data.Photos != null)
                {
                    IEnumerable<int> photoIDs = new List<int>();
                    foreach (DailyReport dr in data.DailyReports ?? new List<DailyReport>())
                    {
                        photoIDs = photoIDs.Concat(dr.Photos).ToList();
                    }
                    foreach (Deficiency deficiency in data.Deficiencies ?? new List<Deficiency>())
                    {
                        photoIDs = photoIDs.Concat(deficiency.Photos).ToList();
                    }
                    foreach (QCList qcList in data.QCLists ?? new List<QCList>())
                    {
                        foreach (QCItem qcItem in qcList.QCItems)
                        {
                            photoIDs = photoIDs.Concat(qcItem.Photos).ToList();
                        }
                    }
                    // Iterates over a copy, because removing from data.Photos while enumerating it
                    // directly would throw. Example: if daily reports list photos 3 and 5 and no
                    // deficiencies or QC lists are loaded, photos 3 and 5 stay and photo 8 is
                    // removed.
                    foreach (Photo photo in data.Photos.ToList())
                    {
                        if (!photoIDs.Contains(photo.ID))
                        {
                            data.Photos.Remove(photo);
                        }
                    }
                }

                // Runs after the filter, so files are checked only for the photos that were kept;
                // 80.0 is where this step's band of 10 progress points starts.
                if (data.Photos != null)
                {
                    this.GetPhotosData(data, 80.0);
                }
            }

            if (drawings)
            {
                this.OnProgress(90, Localize.GetString("LoadingDrawings"));
                // A drawing kind ID is passed as an extra route ID to narrow the list; null
                // fetches every drawing.
                data.Drawings = drawingKindID == null ? this.DownloadData<List<Drawing>>("drawings", "drawings") : this.DownloadData<List<Drawing>>("drawings", "drawings", (int)drawingKindID);

                if (data.Drawings != null)
                {
                    // Drawing files fill the progress band from 90 to 100.
                    this.GetDrawingData(data, 90.0);
                }
            }

            this.OnProgress(100, Localize.GetString("LoadingProjectData"));
            // The project record comes last; if it fails, the method also returns false.
            data.Project = this.DownloadData<Project>("general", "project", projectID);

            this.OnProgressEnd();

            // The loaded flags record what was requested, even when a download in that group
            // failed.
            data.DailyReportsLoaded = dailyReports;
            data.DeficienciesLoaded = deficiencies;
            data.PhotosLoaded = photos;
            data.DrawingsLoaded = drawings;
            data.QCListsLoaded = qcLists;

            return !this.HasError;
        }

        /// <summary>
        /// Links each daily report's workers, work items, machine operations and material
        /// deliveries to their company, WBS item or machine and to the report's ID. It then marks
        /// all of them Unchanged. UploadData sends only Added, Modified or Deleted items, so
        /// freshly loaded data is not sent back.
        /// </summary>
        private static void SetDailyReportData(Data data)
        {
            foreach (DailyReport dailyReport in data.DailyReports)
            {
                foreach (Worker worker in dailyReport.Workers)
                {
                    worker.Company = data.FindCompany(worker.CompanyID);
                    worker.DailyReportID = dailyReport.ID;
                    worker.ObjectState = ObjectState.Unchanged;
                }
                foreach (WorkItem workItem in dailyReport.WorkItems)
                {
                    workItem.Company = data.FindCompany(workItem.CompanyID);
                    workItem.WBSItem = data.FindWBSItem(workItem.WBSItemID);
                    workItem.DailyReportID = dailyReport.ID;
                    workItem.ObjectState = ObjectState.Unchanged;
                }
                foreach (MachineOperation machineOperation in dailyReport.MachineOperations)
                {
                    machineOperation.Company = data.FindCompany(machineOperation.CompanyID);
                    machineOperation.Machine = data.FindMachine(machineOperation.MachineID);
                    machineOperation.DailyReportID = dailyReport.ID;
                    machineOperation.ObjectState = ObjectState.Unchanged;
                }
                foreach (MaterialDelivery materialDelivery in dailyReport.MaterialDeliveries)
                {
                    materialDelivery.Company = data.FindCompany(materialDelivery.CompanyID);
                    materialDelivery.DailyReportID = dailyReport.ID;
                    materialDelivery.ObjectState = ObjectState.Unchanged;
                }
                dailyReport.ObjectState = ObjectState.Unchanged;
            }
        }

        /// <summary>
        /// Gives each QC item its WBS item and list ID and each list its phase and trade, then
        /// marks all of them Unchanged so they are not uploaded again.
        /// </summary>
        private static void SetQCListData(Data data)
        {
            foreach (QCList qcList in data.QCLists)
            {
                foreach (QCItem qcItem in qcList.QCItems)
                {
                    qcItem.WBSItem = data.FindWBSItem(qcItem.WBSItemID);
                    qcItem.QCListID = qcList.ID;
                    qcItem.ObjectState = ObjectState.Unchanged;
                }
                qcList.QCPhase = data.FindQCPhase(qcList.QCPhaseID);
                qcList.QCTrade = data.FindQCTrade(qcList.QCTradeID);
                qcList.ObjectState = ObjectState.Unchanged;
            }
        }

        /// <summary>
        /// Resolves each employee's company and appends the employee to that company's Employees
        /// list, creating the list on first use. Employees for which FindCompany yields null are
        /// left unattached.
        /// </summary>
        private static void SetEmployeeData(Data data)
        {
            foreach (Employee employee in data.Employees)
            {
                employee.Company = data.FindCompany(employee.CompanyID);
                if (employee.Company != null)
                {
                    if (employee.Company.Employees == null)
                    {
                        employee.Company.Employees = new List<Employee>();
                    }
                    employee.Company.Employees.Add(employee);
                }
            }
        }

        /// <summary>
        /// Builds the WBS tree from a flat list. Items without a parent become the roots in
        /// data.WBSItems, and each other item is attached to the item whose ID matches its
        /// ParentID. An item whose parent is not in the list ends up in neither place. Parents are
        /// found by linear search, so the cost grows with the square of the item count. Example:
        /// item 1 (no parent), item 2 (parent 1) and item 3 (parent 9) give the root list [1], item
        /// 1 gains child 2, and item 3 is left out.
        /// </summary>
        private static void SetWBSItemData(Data data, IEnumerable<WBSItem> items)
        {
            data.WBSItems = items.Where((x) => x.ParentID == null).ToList();
            foreach (WBSItem item in items.Where((x) => x.ParentID != null))
            {
                if (item.ParentID != null)
                {
                    WBSItem parentItem = items.FirstOrDefault((x) => x.ID == item.ParentID);
                    if (parentItem != null)
                    {
                        item.Parent = parentItem;
                        parentItem.Children.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves each deficiency's type, status and WBS item, and each causer's company and
        /// status. It sets the causers' DeficiencyID and marks everything Unchanged so it is not
        /// uploaded again.
        /// </summary>
        private static void SetDeficiencyData(Data data)
        {
            foreach (Deficiency deficiency in data.Deficiencies)
            {
                deficiency.DeficiencyType = data.FindDeficiencyType(deficiency.DeficiencyTypeID);
                deficiency.Status = data.FindDeficiencyStatus(deficiency.StatusID);
                deficiency.WBSItem = data.FindWBSItem(deficiency.WBSItemID);
                deficiency.ObjectState = ObjectState.Unchanged;
                foreach (DeficiencyCauser deficiencyCauser in deficiency.DeficiencyCausers)
                {
                    deficiencyCauser.Company = data.FindCompany(deficiencyCauser.CompanyID);
                    deficiencyCauser.Status = data.FindDeficiencyStatus(deficiencyCauser.StatusID);
                    deficiencyCauser.DeficiencyID = deficiency.ID;
                    deficiencyCauser.ObjectState = ObjectState.Unchanged;
                }
            }
        }

        /// <summary>
        /// Links each photo to its WBS item and to the employee who took it, then checks the local
        /// file named by the photo's GUID. A file is downloaded when it is missing or its CRC32
        /// differs from photo.CRC, and photos without a GUID are skipped. Messages are gathered for
        /// the whole loop, and a failure on one photo is reported without stopping the loop.
        /// </summary>
        private void GetPhotosData(Data data, double startProgress)
        {
            this.StartAggregateMessages();
            foreach (Photo photo in data.Photos)
            {
                photo.WBSItem = data.FindWBSItem(photo.WBSItemID);
                photo.PhotoTakenBy = data.FindEmployee(photo.PhotoTakenByID);
                photo.ObjectState = ObjectState.Unchanged;
            }
            string filePath = Settings.FilePath;
            for (int i = 0; i < data.Photos.Count; i++)
            {
                try
                {
                    // Progress runs over a band of 10 points from startProgress: with 80 and four
                    // photos the steps are 82.5, 85, 87.5 and 90.
                    this.OnProgress((startProgress + (((i + 1) / (double)data.Photos.Count) * 10)), string.Format(Localize.GetString("LoadingPhoto"), (i + 1), data.Photos.Count));
                    Photo photo = data.Photos[i];
                    if (photo.GUID != null)
                    {
                        string fileName = Path.Combine(filePath, photo.GUID.Value.ToString());

                        uint? checksum = null;
                        // The checksum stays null for a missing file, which forces the download
                        // below.
                        if (Globals.Instance.Tools.FileExists(fileName))
                        {
                            byte[] bytes = Globals.Instance.Tools.LoadFile(fileName);
                            CMSMobile.Security.CRC32 crc32 = new CMSMobile.Security.CRC32();
                            checksum = crc32.ComputeChecksum(bytes);
                        }

                        if (checksum == null || photo.CRC != checksum)
                        {
                            // DownloadPhoto returns at once while HasError is set, so after a
                            // failed list download earlier in this load, existing files are left
                            // as they are.
                            this.DownloadPhoto(photo.GUID.Value, fileName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.OnMessage(ex.Message);
                }
            }
            this.StopAggregateMessages();
        }

        /// <summary>
        /// Runs the same check-and-download loop as GetPhotosData for drawing files, without the
        /// linking step. The file is named by the drawing's FileName rather than its GUID, so the
        /// name is checked to stay within the file directory before it is used.
        /// </summary>
        private void GetDrawingData(Data data, double startProgress)
        {
            this.StartAggregateMessages();
            for (int i = 0; i < data.Drawings.Count; i++)
            {
                try
                {
                    this.OnProgress((startProgress + (((i + 1) / (double)data.Drawings.Count) * 10)), string.Format(Localize.GetString("LoadingDrawing"), (i + 1), data.Drawings.Count));
                    Drawing drawing = data.Drawings[i];
                    if (drawing.GUID != null)
                    {
                        string fileName = Settings.FilePath + drawing.FileName;
                        // A name that resolves outside Settings.FilePath is reported and skipped,
                        // and the loop moves on to the next drawing.
                        if (!IsInsideFilePath(fileName))
                        {
                            this.OnMessage("Drawing {0} could not be downloaded.", drawing.FileName);
                            continue;
                        }

                        uint? checksum = null;
                        if (Globals.Instance.Tools.FileExists(fileName))
                        {
                            byte[] bytes = Globals.Instance.Tools.LoadFile(fileName);
                            CMSMobile.Security.CRC32 crc32 = new CMSMobile.Security.CRC32();
                            checksum = crc32.ComputeChecksum(bytes);
                        }

                        if (checksum == null || drawing.CRC != checksum)
                        {
                            this.DownloadDrawing(drawing.GUID.Value, fileName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.OnMessage(ex.Message);
                }
            }
            this.StopAggregateMessages();
        }

        /// <summary>
        /// Resolves both the base directory and the file to absolute paths, and accepts the file
        /// only if its path starts with the base, compared ordinally. An empty FilePath stands for
        /// the current directory. Example: with FilePath /data/files/ and FileName ../x.pdf, the
        /// full name is /data/x.pdf. That does not start with /data/files/, so the file is
        /// rejected.
        /// </summary>
        private static bool IsInsideFilePath(string fileName)
        {
            string basePath = string.IsNullOrEmpty(Settings.FilePath) ? "." + Path.DirectorySeparatorChar : Settings.FilePath;
            string fullBase = Path.GetFullPath(basePath);
            string fullName = Path.GetFullPath(fileName);
            return fullName.StartsWith(fullBase, StringComparison.Ordinal);
        }

        /// <summary>
        /// Sends local changes only when data.SynchronizationRequired is true; otherwise it returns
        /// without raising any event. The order matters. WBS items and machines get their server
        /// IDs before the records that refer to them. Photos are uploaded before the daily reports,
        /// deficiencies and QC items that list photo IDs, so those references are rewritten in
        /// time. Each step gets its own slice of the progress range from 0 to 100.
        /// </summary>
        public void SaveProjectData(Data data)
        {
            if (!data.SynchronizationRequired)
            {
                return;
            }

            this.StartAggregateMessages();

            this.OnProgressStart();

            // If UploadPhoto fails, it sets HasError, and each later UploadData call returns at
            // once, so the remaining changes are not sent.
            this.ResetError();

            this.UploadWBS(data, 0, 5);
            this.UploadMachines(data, 5, 10);
            this.UploadPhotos(data, 10, 40);
            this.UploadDailyReports(data, 40, 60);
            this.UploadDeficiencies(data, 60, 80);
            this.UploadQCLists(data, 80, 100);

            this.OnProgressEnd();

            // Stopping aggregation raises one Message with every problem gathered during the save.
            this.StopAggregateMessages();
        }

        /// <summary>
        /// On insert, the local ID is kept in Tag before AddItem replaces ID with the server's ID.
        /// Afterwards, every work item, deficiency, photo and QC item still holding the old ID is
        /// pointed at the new one, and Tag is cleared. Example: a new item with local ID 7 that is
        /// saved as server ID 120 turns every WBSItemID of 7 into 120.
        /// </summary>
        private void UploadWBS(Data data, double startProgress, double endProgress)
        {
            this.UploadData(data.GetAllWBSItems(), "Project", "WBSItem", startProgress, endProgress, Localize.GetString("SavingWBS"),
                delegate (WBSItem item)
                {
                    item.Tag = item.ID;
                    return true;
                },
                delegate (WBSItem item)
                {
                    foreach (DailyReport dailyReport in data.DailyReports)
                    {
                        foreach (WorkItem workItem in dailyReport.WorkItems.Where(x => x.WBSItemID is int && x.WBSItemID == (int)item.Tag))
                        {
                            workItem.WBSItemID = item.ID;
                        }
                    }
                    foreach (Deficiency deficiency in data.Deficiencies.Where(x => x.WBSItemID is int && x.WBSItemID == (int)item.Tag))
                    {
                        deficiency.WBSItemID = item.ID;
                    }
                    foreach (Photo photo in data.Photos.Where(x => x.WBSItemID is int && x.WBSItemID == (int)item.Tag))
                    {
                        photo.WBSItemID = item.ID;
                    }
                    foreach (QCItem qcItem in data.QCLists.SelectMany(x => x.QCItems).Where(x => x.WBSItemID is int && x.WBSItemID == (int)item.Tag))
                    {
                        qcItem.WBSItemID = item.ID;
                    }
                    item.Tag = null;
                },
                null, null, null,
                delegate (WBSItem item)
                {
                    // The list sent is a flat copy of the tree, so a deleted item leaves the tree
                    // here.
                    (item.Parent != null ? item.Parent.Children : data.WBSItems).Remove(item);
                });
        }

        /// <summary>
        /// Uses the same ID remapping as UploadWBS, applied to the machine operations of each daily
        /// report.
        /// </summary>
        private void UploadMachines(Data data, double startProgress, double endProgress)
        {
            this.UploadData(data.Machines, "Project", "Machine", startProgress, endProgress, Localize.GetString("SavingMachines"),
                delegate (Machine item)
                {
                    item.Tag = item.ID;
                    return true;
                },
                delegate (Machine item)
                {
                    foreach (DailyReport dailyReport in data.DailyReports)
                    {
                        foreach (MachineOperation machineOperation in dailyReport.MachineOperations.Where(x => x.MachineID is int && x.MachineID == (int)item.Tag))
                        {
                            machineOperation.MachineID = item.ID;
                        }
                    }
                    item.Tag = null;
                },
                null, null, null, null);
        }

        /// <summary>
        /// beforeInsert sends the photo file first and lets the record be created only when
        /// UploadPhoto returned a non-empty GUID, which is stored on the photo. afterInsert
        /// replaces the old ID with the server ID in the photo lists of daily reports, deficiencies
        /// and QC items. The new ID is appended, so its place in each list changes.
        /// </summary>
        private void UploadPhotos(Data data, double startProgress, double endProgress)
        {
            this.UploadData(data.Photos, "Photos", "Photo", startProgress, endProgress, Localize.GetString("SavingPhotos"),
                delegate (Photo photo)
                {
                    Guid guid = Guid.Empty;
                    if (photo.GUID != null)
                    {
                        guid = this.UploadPhoto(photo.GUID.Value);
                        photo.GUID = guid;
                    }
                    photo.Tag = photo.ID;
                    return guid != Guid.Empty;
                },
                delegate (Photo photo)
                {
                    foreach (DailyReport dailyReport in data.DailyReports)
                    {
                        if (dailyReport.Photos.Contains((int)photo.Tag))
                        {
                            dailyReport.Photos.Remove((int)photo.Tag);
                            dailyReport.Photos.Add(photo.ID);
                        }
                    }
                    foreach (Deficiency deficiency in data.Deficiencies)
                    {
                        if (deficiency.Photos.Contains((int)photo.Tag))
                        {
                            deficiency.Photos.Remove((int)photo.Tag);
                            deficiency.Photos.Add(photo.ID);
                        }
                    }
                    foreach (QCList qcList in data.QCLists)
                    {
                        foreach (QCItem qcItem in qcList.QCItems)
                        {
                            if (qcItem.Photos.Contains((int)photo.Tag))
                            {
                                qcItem.Photos.Remove((int)photo.Tag);
                                qcItem.Photos.Add(photo.ID);
                            }
                        }
                    }
                    photo.Tag = null;
                },
                null, null, null, null);

        }

        /// <summary>
        /// Uploads the reports in the first half of the range. afterInsert copies each new report
        /// ID to the report's workers, work items, machine operations and deliveries, which are
        /// then uploaded report by report in the second half.
        /// </summary>
        private void UploadDailyReports(Data data, double startProgress, double endProgress)
        {
            // Example: a range from 40 to 60 gives a middle of 50.
            double middleProgress = ((endProgress - startProgress) / 2) + startProgress;

            this.UploadData(data.DailyReports, "DailyReports", "DailyReport", startProgress, middleProgress, Localize.GetString("SavingDailyReports"),
                null,
                delegate (DailyReport dailyReport)
                {
                    foreach (Worker worker in dailyReport.Workers)
                    {
                        worker.DailyReportID = dailyReport.ID;
                    }
                    foreach (WorkItem workItem in dailyReport.WorkItems)
                    {
                        workItem.DailyReportID = dailyReport.ID;
                    }
                    foreach (MachineOperation machineOperation in dailyReport.MachineOperations)
                    {
                        machineOperation.DailyReportID = dailyReport.ID;
                    }
                    foreach (MaterialDelivery materialDelivery in dailyReport.MaterialDeliveries)
                    {
                        materialDelivery.DailyReportID = dailyReport.ID;
                    }
                },
                null, null, null, null);

            // Children are passed for every report, not only new ones, because UploadData skips
            // items that are Unchanged.
            for (int i = 0; i < data.DailyReports.Count; i++)
            {
                double progress = i * 100d / data.DailyReports.Count / (endProgress - middleProgress);
                DailyReport dailyReport = data.DailyReports[i];
                this.UploadData(dailyReport.Workers, "DailyReports", "Worker", middleProgress + progress, middleProgress + progress, Localize.GetString("SavingDailyReports"));
                this.UploadData(dailyReport.WorkItems, "DailyReports", "WorkItem", middleProgress + progress, middleProgress + progress, Localize.GetString("SavingDailyReports"));
                this.UploadData(dailyReport.MachineOperations, "DailyReports", "MachineOperation", middleProgress + progress, middleProgress + progress, Localize.GetString("SavingDailyReports"));
                this.UploadData(dailyReport.MaterialDeliveries, "DailyReports", "MaterialDelivery", middleProgress + progress, middleProgress + progress, Localize.GetString("SavingDailyReports"));
            }
        }

        /// <summary>
        /// Follows the same two-phase pattern: first the deficiencies, then the causers of each,
        /// which afterInsert has given the new DeficiencyID.
        /// </summary>
        private void UploadDeficiencies(Data data, double startProgress, double endProgress)
        {
            double middleProgress = ((endProgress - startProgress) / 2) + startProgress;

            this.UploadData(data.Deficiencies, "Deficiencies", "Deficiency", startProgress, middleProgress, Localize.GetString("SavingDeficiencies"),
                null,
                delegate (Deficiency deficiency)
                {
                    foreach (DeficiencyCauser deficiencyCauser in deficiency.DeficiencyCausers)
                    {
                        deficiencyCauser.DeficiencyID = deficiency.ID;
                    }
                },
                null, null, null, null);

            for (int i = 0; i < data.Deficiencies.Count; i++)
            {
                double progress = i * 100d / data.Deficiencies.Count / (endProgress - middleProgress);
                Deficiency deficiency = data.Deficiencies[i];
                this.UploadData(deficiency.DeficiencyCausers, "Deficiencies", "Causer", middleProgress + progress, middleProgress + progress, Localize.GetString("SavingDeficiencies"));
            }
        }

        /// <summary>
        /// Follows the same two-phase pattern for QC lists and their items, which afterInsert has
        /// given the new QCListID.
        /// </summary>
        private void UploadQCLists(Data data, double startProgress, double endProgress)
        {
            double middleProgress = ((endProgress - startProgress) / 2) + startProgress;

            this.UploadData(data.QCLists, "QC", "QCList", startProgress, middleProgress, Localize.GetString("SavingQCLists"),
                null,
                delegate (QCList qcList)
                {
                    foreach (QCItem qcItem in qcList.QCItems)
                    {
                        qcItem.QCListID = qcList.ID;
                    }
                },
                null, null, null, null);

            for (int i = 0; i < data.QCLists.Count; i++)
            {
                double progress = i * 100d / data.QCLists.Count / (endProgress - middleProgress);
                QCList qcList = data.QCLists[i];
                this.UploadData(qcList.QCItems, "QC", "QCItem", middleProgress + progress, middleProgress + progress, Localize.GetString("SavingQCLists"));
            }
        }

        #endregion Public

        #region Private

        private void OnProgressStart()
        {
            this.ProgressStart?.Invoke(this, EventArgs.Empty);
        }

        private void OnProgressEnd()
        {
            this.ProgressEnd?.Invoke(this, EventArgs.Empty);
        }

        private void OnProgress(double value, string text)
        {
            this.Progress?.Invoke(this, new ProgressEventArgs(value, text));
        }

        /// <summary>
        /// While aggregation is off, the text is raised at once. While it is on, each distinct text
        /// is counted. Once more than ten distinct texts are held, later messages are dropped,
        /// repeats included, and a single entry from the MoreThanXMessages resource is added.
        /// Example: eleven distinct texts are kept, the twelfth adds the summary entry, and any
        /// after that change nothing.
        /// </summary>
        private void OnMessage(string message, params object[] args)
        {
            // Only a message with arguments goes through string.Format, so braces in a text that
            // is passed alone are kept as they are.
            if (args.Length > 0)
            {
                message = string.Format(message, args);
            }
            if (this.aggregateMessages)
            {
                if (this.errors.Count > 10)
                {
                    if (!this.errors.ContainsKey(string.Format(Resources.MoreThanXMessages, 10)))
                    {
                        this.errors[string.Format(Resources.MoreThanXMessages, 10)] = 1;
                    }
                    return;
                }
                else if (this.errors.ContainsKey(message))
                {
                    this.errors[message]++;
                }
                else
                {
                    this.errors.Add(message, 1);
                }
            }
            else
            {
                this.Message?.Invoke(this, new MessageEventArgs(message));
            }
        }

        /// <summary>
        /// Clears the buffer so messages from an earlier batch are not repeated; a second Start
        /// before Stop would discard what was gathered.
        /// </summary>
        private void StartAggregateMessages()
        {
            this.aggregateMessages = true;
            this.errors.Clear();
        }

        /// <summary>
        /// Turns aggregation off before sending, so the final OnMessage raises the Message event
        /// instead of storing the summary in the buffer. Entries are joined by newlines, and a
        /// count above one is appended, as in "Timeout (3)". With no entries, no message is raised.
        /// </summary>
        private void StopAggregateMessages()
        {
            this.aggregateMessages = false;

            if (this.errors.Count == 0)
            {
                return;
            }

            string message = "";
            foreach (KeyValuePair<string, int> error in this.errors.ToList())
            {
                if (!string.IsNullOrWhiteSpace(message))
                {
                    message += Environment.NewLine;
                }
                if (error.Value > 1)
                {
                    message += error.Key + " (" + error.Value.ToString() + ")";
                }
                else
                {
                    message += error.Key;
                }
            }

            this.OnMessage(message);
        }

        private void ResetError()
        {
            this.HasError = false;
        }

        /// <summary>
        /// This overload takes no callbacks and serves child records that need no ID remapping.
        /// </summary>
        private void UploadData<T>(List<T> items, string controller, string action, double progressStart, double progressEnd, string progressText)
            where T : IEditableDatabaseItem
        {
            this.UploadData(items, controller, action, progressStart, progressEnd, progressText, null, null, null, null, null, null);
        }

        /// <summary>
        /// Sends each item according to its ObjectState: Added through AddItem, Modified through
        /// UpdateItem and Deleted through DeleteItem, while Unchanged items are skipped. The
        /// callbacks are optional. A before callback that returns false skips the request, and an
        /// after callback runs only when the server accepted it. Item i is reported at
        /// progressStart plus i times the range divided by the count, so 3 items over 10 to 40
        /// report 10, 20 and 30.
        /// </summary>
        private void UploadData<T>(List<T> items, string controller, string action, double progressStart, double progressEnd, string progressText, Func<T, bool> beforeInsert, Action<T> afterInsert, Func<T, bool> beforeUpdate, Action<T> afterUpdate, Func<T, bool> beforeDelete, Action<T> afterDelete)
            where T : IEditableDatabaseItem
        {
            if (this.HasError == true)
            {
                return;
            }

            var progressRange = progressEnd - progressStart;

            // The loop uses an index so that DeleteItem can remove items while it runs.
            for (int i = 0; i < items.Count; i++)
            {
                T item = items[i];
                switch (item.ObjectState)
                {
                    case ObjectState.Added:
                        this.AddItem(item, controller, action, beforeInsert, afterInsert);
                        break;
                    case ObjectState.Modified:
                        this.UpdateItem(item, controller, action, beforeUpdate, afterUpdate);
                        break;
                    case ObjectState.Deleted:
                        this.DeleteItem(item, items, controller, action, beforeDelete, afterDelete);
                        // A deleted item has left the list, and the next one has moved up to i.
                        if (!items.Contains(item))
                        {
                            i--;
                        }
                        break;
                    default:
                        break;
                }

                this.OnProgress(((i * progressRange / items.Count) + progressStart), progressText);
            }
        }

        /// <summary>
        /// Success needs status 201 Created. The created item in the response body supplies the
        /// server ID, which is copied onto the local item when it has a key. The item is then
        /// marked Unchanged and afterInsert runs; an empty body keeps the local ID. On any failure
        /// the item stays Added, so a later UploadData call sends it again. The failure message
        /// uses the item's string form and the status description.
        /// </summary>
        private void AddItem<T>(T item, string controller, string action, Func<T, bool> beforeInsert, Action<T> afterInsert)
            where T : IEditableDatabaseItem
        {
            if (beforeInsert == null || beforeInsert(item) == true)
            {
                HttpWebResponse response = null;
                try
                {
                    // A thrown exception leaves response null, so the item is also reported below
                    // as one that could not be created.
                    response = this.provider.CreateData(controller, action, item);
                }
                catch (Exception ex)
                {
                    this.OnMessage(ex.Message + Environment.NewLine + "Controller: " + controller + Environment.NewLine + "Action: " + action);
                }
                if (response != null && response.StatusCode == HttpStatusCode.Created)
                {
                    try
                    {
                        Stream responseStream = response.GetResponseStream();
                        if (responseStream != null && response.ContentLength > 0)
                        {
                            T newItem = JsonHelper.JsonDeserialize<T>(responseStream);
                            if (newItem != null)
                            {
                                if (newItem is IKeyedDatabaseItem)
                                {
                                    ((IKeyedDatabaseItem)item).ID = ((IKeyedDatabaseItem)newItem).ID;
                                }
                            }
                        }
                        item.ObjectState = ObjectState.Unchanged;
                        afterInsert?.Invoke(item);
                    }
                    catch (Exception ex)
                    {
                        this.OnMessage(ex.Message + Environment.NewLine + "Controller: " + controller + Environment.NewLine + "Action: " + action);
                    }
                }
                else
                {
                    string message = string.Format(Resources.EntryCannotBeCreated, item);
                    if (response != null)
                    {
                        message += " " + string.Format(Resources.ServerReturnedStatus, response.StatusDescription);
                    }

                    this.OnMessage(message);
                }
                // The response holds its connection until it is disposed.
                response?.Dispose();
            }
        }

        /// <summary>
        /// Success needs 204 No Content, and the item's ID goes with the request. On failure the
        /// item stays Modified, so a later UploadData call sends it again.
        /// </summary>
        private void UpdateItem<T>(T item, string controller, string action, Func<T, bool> beforeUpdate, Action<T> afterUpdate)
            where T : IEditableDatabaseItem
        {
            if (beforeUpdate == null || beforeUpdate(item) == true)
            {
                HttpWebResponse response = null;
                try
                {
                    response = this.provider.UpdateData(controller, action, item, item.GetID());
                }
                catch (Exception ex)
                {
                    this.OnMessage(ex.Message + Environment.NewLine + "Controller: " + controller + Environment.NewLine + "Action: " + action);
                }
                if (response != null && response.StatusCode == HttpStatusCode.NoContent)
                {
                    item.ObjectState = ObjectState.Unchanged;
                    afterUpdate?.Invoke(item);
                }
                else
                {
                    string message = string.Format(Resources.EntryCannotBeUpdated, item);
                    if (response != null)
                    {
                        message += " " + string.Format(Resources.ServerReturnedStatus, response.StatusDescription);
                    }

                    this.OnMessage(message);
                }
                // The response holds its connection until it is disposed.
                response?.Dispose();
            }
        }

        /// <summary>
        /// Success needs 202 Accepted, after which the item is removed from the list passed in;
        /// UploadData checks that list to keep its index right. On failure the item stays in the
        /// list and stays Deleted.
        /// </summary>
        private void DeleteItem<T>(T item, List<T> items, string controller, string action, Func<T, bool> beforeDelete, Action<T> afterDelete)
            where T : IEditableDatabaseItem
        {
            if (beforeDelete == null || beforeDelete(item))
            {
                HttpWebResponse response = null;
                try
                {
                    response = this.provider.DeleteData(controller, action, item, item.GetID());
                }
                catch (Exception ex)
                {
                    this.OnMessage(ex.Message + Environment.NewLine + "Controller: " + controller + Environment.NewLine + "Action: " + action);
                }
                if (response != null && response.StatusCode == HttpStatusCode.Accepted)
                {
                    items.Remove(item);
                    afterDelete?.Invoke(item);
                }
                else
                {
                    string message = string.Format(Resources.EntryCannotBeDeleted, item);
                    if (response != null)
                    {
                        message += " " + string.Format(Resources.ServerReturnedStatus, response.StatusDescription);
                    }

                    this.OnMessage(message);
                }
                // The response holds its connection until it is disposed.
                response?.Dispose();
            }
        }

        /// <summary>
        /// Wraps the provider's download. Any exception is reported with the controller and action,
        /// sets HasError and yields default, which is null for reference types.
        /// </summary>
        private T DownloadData<T>(string controller, string action, params int[] ids)
        {
            try
            {
                return this.provider.DownloadData<T>(controller, action, ids);
            }
            catch (Exception ex)
            {
                this.OnMessage(ex.Message + Environment.NewLine + "Controller: " + controller + Environment.NewLine + "Action: " + action);
                this.HasError = true;
                return default;
            }
        }

        /// <summary>
        /// Fetches the photo with a GET request that carries the provider's headers and reads the
        /// whole body into memory. The file is replaced only when the body is not empty, so an
        /// empty response keeps the old file. Any failure returns false without setting HasError,
        /// so one bad photo does not stop the rest.
        /// </summary>
        private bool DownloadPhoto(Guid id, string filename)
        {
            if (this.HasError == true)
            {
                return false;
            }

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(this.provider.GetFileURL("Photos", "DownloadPhoto", id, Array.Empty<Tuple<string, string>>()));
                request.Method = "GET";
                this.provider.SetHeader(request);
                using HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse();
                using Stream responseStream = httpWebResponse.GetResponseStream();
                using MemoryStream memoryStream = new MemoryStream();
                responseStream.CopyTo(memoryStream);
                byte[] bytes = memoryStream.ToArray();

                if (bytes != null && bytes.Length != 0)
                {
                    Globals.Instance.Tools.DeleteFile(filename);
                    File.WriteAllBytes(filename, bytes);
                    return true;
                }

                this.OnMessage("Photo {0} could not be downloaded.", Path.GetFileName(filename));
                return false;
            }
            catch (WebException webEx)
            {
                string message = "";
                // On an HTTP error, a "Message" field from the server's JSON error body is
                // preferred. If there is no response, or the field is absent or blank, the
                // exception text is used.
                Dictionary<string, string> responseMessage = webEx.Response == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(new StreamReader(webEx.Response.GetResponseStream()).ReadToEnd());
                if (responseMessage != null && responseMessage.ContainsKey("Message"))
                {
                    message = responseMessage["Message"];
                }

                if (string.IsNullOrWhiteSpace(message))
                {
                    message = webEx.Message;
                }

                this.OnMessage("Photo {0} could not be downloaded. {1}", Path.GetFileName(filename), message);
                return false;
            }
            catch (Exception ex)
            {
                this.OnMessage(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Posts the local file named by the GUID with the provider's headers and reads the
        /// server's reply as a GUID. If the server assigned a different GUID, the local file is
        /// renamed to it, so the file stays named after the photo's GUID. Any failure sets HasError
        /// and returns Guid.Empty, which stops the rest of the save's uploads.
        /// </summary>
        private Guid UploadPhoto(Guid id)
        {
            if (this.HasError == true)
            {
                return Guid.Empty;
            }

            Uri uri = this.provider.GetURL("Photos", "UploadPhoto");
            string filename = Settings.FilePath + id.ToString();
            try
            {
                string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                this.provider.SetHeader(request);
                request.ContentType = "multipart/form-data; boundary=" + boundary;
                request.Method = "POST";
                using (FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    request.ContentLength = fileStream.Length;
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        // Copies in chunks of at most 4096 bytes; for an empty file the buffer has
                        // length 0, Read returns 0 and nothing is written.
                        byte[] buffer = new byte[(int)Math.Min(4096, fileStream.Length)];
                        int bytesRead = 0;
                        while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            requestStream.Write(buffer, 0, bytesRead);
                        }
                    }
                }
                using WebResponse response = request.GetResponse();
                using Stream responseStream = response.GetResponseStream();
                using StreamReader streamReader = new StreamReader(responseStream);
                string responseString = streamReader.ReadToEnd();
                // The reply is a JSON string, so its quotes are removed before parsing; a reply
                // that is not a GUID throws and is handled as a failed upload.
                responseString = responseString.Replace("\"", "");
                Guid newID = new Guid(responseString);
                if (id != newID)
                {
                    File.Move(Settings.FilePath + id.ToString(), Settings.FilePath + newID.ToString());
                }
                id = newID;
            }
            catch (Exception ex)
            {
                this.OnMessage(ex.Message);
                this.HasError = true;
                return Guid.Empty;
            }

            return id;
        }

        /// <summary>
        /// Downloads a drawing with a WebClient that carries the provider's headers. The existing
        /// file is deleted before the request, so after a failed download no file remains at that
        /// path, and the next load downloads it again. Failures return false without setting
        /// HasError.
        /// </summary>
        private bool DownloadDrawing(Guid id, string filename)
        {
            if (this.HasError == true)
            {
                return false;
            }

            try
            {
                Globals.Instance.Tools.DeleteFile(filename);
                Uri uri = this.provider.GetFileURL("Drawings", "DownloadDrawing", id, Array.Empty<Tuple<string, string>>());

                using WebClient webClient = new WebClient();
                this.provider.SetHeader(webClient);
                byte[] bytes = webClient.DownloadData(uri);

                if (bytes != null && bytes.Length != 0)
                {
                    Globals.Instance.Tools.DeleteFile(filename);
                    File.WriteAllBytes(filename, bytes);
                    return true;
                }

                this.OnMessage("Drawing {0} could not be downloaded.", Path.GetFileName(filename));
                return false;
            }
            catch (WebException webEx)
            {
                // StatusDescription is null when no HTTP response came back, which leaves the
                // second placeholder empty.
                this.OnMessage("Drawing {0} could not be downloaded. {1}", Path.GetFileName(filename), (webEx.Response as HttpWebResponse)?.StatusDescription);
                return false;
            }
            catch (Exception ex)
            {
                this.OnMessage(ex.Message);
                return false;
            }
        }

        #endregion Private
    }
}
