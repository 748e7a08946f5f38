/*
 * Holds the app's working copy of a project's data: lookup lists, a tree of WBS items, machines,
 * daily reports with their rows, deficiencies, photos and QC lists, with add, find and delete
 * operations over them. New records get negative temporary IDs, each one below the smallest ID
 * already used for its kind. Deleting a record that is still Added drops it from its list. Any
 * other record stays in place marked Deleted. SynchronizationRequired reads these ObjectState
 * marks to tell whether anything has changed. Photo files live under Settings.FilePath, named by
 * the photo's GUID, and are handled through Globals.Instance.Tools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace CMSMobile
{
    /// <summary>
    /// The add methods put the new object into the stored list and return that same object, so a
    /// caller that edits the returned record edits the stored one.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Project information
        /// </summary>
        public Project Project { get; set; }

        /// <summary>
        /// List of deficiency types
        /// </summary>
        public List<DeficiencyType> DeficiencyTypes { get; set; }

        /// <summary>
        /// List of deficiency statuses
        /// </summary>
        public List<DeficiencyStatus> DeficiencyStatuses { get; set; }

        /// <summary>
        /// List of QC phases
        /// </summary>
        public List<QCPhase> QCPhases { get; set; }

        /// <summary>
        /// List of QC trades
        /// </summary>
        public List<QCTrade> QCTrades { get; set; }

        /// <summary>
        /// List of companies working on site
        /// </summary>
        public List<Company> Companies { get; set; }

        /// <summary>
        /// List of employees visiting the site
        /// </summary>
        public List<Employee> Employees { get; set; }

        /// <summary>
        /// List of WBS Items
        /// </summary>
        public List<WBSItem> WBSItems { get; set; }

        /// <summary>
        /// Add a WBS Item to list at root level.
        /// Returns the new WBS Item.
        /// </summary>
        /// <returns></returns>
        public WBSItem AddWBSItem()
        {
            // A new root item starts as Added, so deleting it before it is synchronized removes it
            // outright instead of marking it Deleted.
            WBSItem wbsItem = new WBSItem();
            wbsItem.ObjectState = ObjectState.Added;
            // Negative IDs mark items not yet known to the server. The smallest ID in the tree is
            // taken and decremented, so with existing IDs 12, -1 and -3 the new item gets -4; with
            // none below zero it gets -1.
            int id = Math.Min(0, getMinID(WBSItems));
            id--;
            wbsItem.ID = id;
            WBSItems.Add(wbsItem);
            return wbsItem;
        }

        /// <summary>
        /// Add a WBS Item to the list as a child of given WBS item.
        /// Returns the new WBS Item.
        /// </summary>
        /// <param name="parent">Parent item</param>
        /// <returns></returns>
        public WBSItem AddWBSItem(WBSItem parent)
        {
            WBSItem child = new WBSItem();
            child.ObjectState = ObjectState.Added;
            // The minimum is taken over the whole tree from the root list, not just the parent's
            // children, so a child never reuses an ID held elsewhere in the tree; with a root at
            // -2 and a grandchild at -5, the new child gets -6.
            int id = Math.Min(0, getMinID(WBSItems));
            id--;
            child.ID = id;
            // The child is linked both ways because DeleteWBSItem uses Parent to find the list it
            // must remove an Added item from; the child is not put into the root WBSItems list.
            parent.Children.Add(child);
            child.Parent = parent;
            return child;
        }

        /// <summary>
        /// Depth-first walk that returns the smallest ID anywhere at or below the given items, or
        /// int.MaxValue when there are none; callers clamp the result with Math.Min(0, ...), so an
        /// empty tree or one with only positive IDs yields 0. Every item's Children must be
        /// non-null, since it is read without a check.
        /// </summary>
        private int getMinID(IEnumerable<WBSItem> items)
        {
            int min = int.MaxValue;
            foreach (var item in items)
            {
                if (item.ID < min) min = item.ID;
                if (item.Children.Any())
                {
                    int childMin = getMinID(item.Children);
                    if (childMin < min) min = childMin;
                }
            }
            return min;
        }

        /// <summary>
        /// Like the other Find methods below, returns null for a null ID or a null list and
        /// otherwise the first entry whose ID equals the value; the comparison is lifted to int?,
        /// so it works on the nullable directly.
        /// </summary>
        public Company FindCompany(int? id)
        {
            if (!id.HasValue) return null;
            if (Companies == null) return null;
            return Companies.FirstOrDefault(x => x.ID == id);
        }

        public Employee FindEmployee(int? id)
        {
            if (!id.HasValue) return null;
            if (Employees == null) return null;
            return Employees.FirstOrDefault(x => x.ID == id);
        }

        public DeficiencyStatus FindDeficiencyStatus(int? id)
        {
            if (!id.HasValue) return null;
            if (DeficiencyStatuses == null) return null;
            return DeficiencyStatuses.FirstOrDefault(x => x.ID == id);
        }

        public DeficiencyType FindDeficiencyType(int? id)
        {
            if (!id.HasValue) return null;
            if (DeficiencyTypes == null) return null;
            return DeficiencyTypes.FirstOrDefault(x => x.ID == id);
        }

        public QCPhase FindQCPhase(int? id)
        {
            if (!id.HasValue) return null;
            if (QCPhases == null) return null;
            return QCPhases.FirstOrDefault(x => x.ID == id);
        }

        public QCTrade FindQCTrade(int? id)
        {
            if (!id.HasValue) return null;
            if (QCTrades == null) return null;
            return QCTrades.FirstOrDefault(x => x.ID == id);
        }

        public Machine FindMachine(int? id)
        {
            if (!id.HasValue) return null;
            if (Machines == null) return null;
            return Machines.FirstOrDefault(x => x.ID == id);
        }

        /// <summary>
        /// Find given WBS item by id
        /// </summary>
        /// <param name="id">Wbs item id being searched for</param>
        /// <returns></returns>
        public WBSItem FindWBSItem(int? id)
        {
            // A null ID never matches; otherwise the whole tree is searched, including items
            // marked Deleted that are still in it.
            if (!id.HasValue) return null;
            return findWBSItem(WBSItems, id.Value);
        }

        /// <summary>
        /// Pre-order depth-first search: each item is tested before its children, and the first
        /// match ends the walk, so siblings after a hit are never visited.
        /// </summary>
        private WBSItem findWBSItem(IEnumerable<WBSItem> items, int id)
        {
            foreach (WBSItem item in items)
            {
                if (item.ID == id) return item;
                WBSItem child = findWBSItem(item.Children, id);
                if (child != null) return child;
            }
            return null;
        }

        /// <summary>
        /// Return all WBS Items as a list
        /// </summary>
        /// <returns></returns>
        public List<WBSItem> GetAllWBSItems()
        {
            // Flattens the tree in pre-order, each parent before its children; root A with child B
            // and a second root C gives A, B, C. Items marked Deleted stay in the tree and so
            // appear in the result.
            List<WBSItem> list = new List<WBSItem>();
            addWBSItemsToList(list, WBSItems);
            return list;
        }

        private void addWBSItemsToList(List<WBSItem> list, IEnumerable<WBSItem> items)
        {
            foreach (WBSItem item in items)
            {
                list.Add(item);
                if (item.Children.Any())
                {
                    addWBSItemsToList(list, item.Children);
                }
            }
        }

        /// <summary>
        /// Delete WBS Item from list
        /// </summary>
        /// <param name="id"></param>
        public void DeleteWBSItem(int id)
        {
            // The lookup searches the whole tree, so sub-items are found as well.
            var wbsItem = FindWBSItem(id);
            if (wbsItem != null)
            {
                // An Added item has never been synchronized, so it is detached from its parent or
                // the root list, its children going with it; any other item stays in the tree
                // marked Deleted so SynchronizationRequired still sees it.
                if (wbsItem.ObjectState == ObjectState.Added)
                {
                    if (wbsItem.Parent != null)
                    {
                        wbsItem.Parent.Children.Remove(wbsItem);
                    }
                    else
                    {
                        WBSItems.Remove(wbsItem);
                    }
                }
                else
                {
                    wbsItem.ObjectState = ObjectState.Deleted;
                }
            }


            // Remove wbs item from daily reports
            foreach (var dailyReport in DailyReports)
            {
                // These clean-ups run whether or not the lookup found an item, and they match on
                // the ID alone.
                foreach (WorkItem workItem in dailyReport.WorkItems.Where(
                    x => x.WBSItemID == id))
                {
                    // Clearing the reference also clears WBSItemID.
                    workItem.WBSItem = null;
                }
            }
            // Remove wbs item from deficiencies
            foreach (var deficiency in Deficiencies.Where(
                x => x.WBSItemID == id))
            {
                deficiency.WBSItem = null;
            }
            // Remove wbs item from photos
            foreach (var photo in Photos.Where(
                x => x.WBSItemID == id))
            {
                photo.WBSItem = null;
            }
        }


        /// <summary>
        /// List of drawings
        /// </summary>
        public List<Drawing> Drawings { get; set; }


        /// <summary>
        /// List of drawing kinds
        /// </summary>
        public List<DrawingKind> DrawingKinds { get; set; }


        /// <summary>
        /// List of machines operating on site
        /// </summary>
        public List<Machine> Machines { get; set; }


        /// <summary>
        /// Add a new machine to the list
        /// </summary>
        /// <returns></returns>
        public Machine AddMachine()
        {
            Machine machine = new Machine();
            machine.ObjectState = ObjectState.Added;
            // With machines 5 and -2, the minimum -2 is below 0, so the new machine gets -3; with
            // only 3 and 7, or with no machines, id stays 0 and becomes -1. Deleted machines stay
            // in the list and still count.
            int id = 0;
            if (Machines.Any())
            {
                if (Machines.Min(x => x.ID) < id)
                    id = Machines.Min(x => x.ID);
            }
            id--;
            machine.ID = id;
            Machines.Add(machine);
            return machine;
        }


        /// <summary>
        /// Delete machine
        /// </summary>
        /// <param name="id"></param>
        public void DeleteMachine(int id)
        {
            // Only the machine list is searched; an Added machine is dropped and any other is kept
            // and marked Deleted.
            var machine = Machines.FirstOrDefault(x => x.ID == id);
            if (machine != null)
            {
                if (machine.ObjectState == ObjectState.Added)
                {
                    Machines.Remove(machine);
                }
                else
                {
                    machine.ObjectState = ObjectState.Deleted;
                }

                // Remove machine from daily report
                foreach (var dailyReport in DailyReports)
                {
                    // Operations in every daily report that point at this machine lose the
                    // reference but stay in their reports; this happens only when the machine was
                    // found.
                    foreach (MachineOperation machineOperation in dailyReport.MachineOperations.Where(
                        x => x.MachineID == id))
                    {
                        machineOperation.Machine = null;
                    }
                }
            }
        }


        /// <summary>
        /// List of daily reports
        /// </summary>
        public List<DailyReport> DailyReports { get; set; }


        /// <summary>
        /// Add a new daily report with given date
        /// </summary>
        public DailyReport AddDailyReport(DateTime date, DailyReport lastDailyReport)
        {
            DailyReport dailyReport = new DailyReport();
            // Only the start and end work times carry over from lastDailyReport; everything else
            // starts at the DailyReport defaults, and the day comes from the date argument.
            if (lastDailyReport != null)
            {
                dailyReport.WorkTimeStart = lastDailyReport.WorkTimeStart;
                dailyReport.WorkTimeEnd = lastDailyReport.WorkTimeEnd;
            }
            dailyReport.ObjectState = ObjectState.Added;
            dailyReport.Day = date;
            // The ID is counted among daily reports only, with the same minimum rule as
            // AddMachine.
            int id = 0;
            if (DailyReports.Any())
            {
                if (DailyReports.Min(x => x.ID) < id)
                    id = DailyReports.Min(x => x.ID);
            }
            id--;
            dailyReport.ID = id;
            DailyReports.Add(dailyReport);
            return dailyReport;
        }


        /// <summary>
        /// Add a copy of given daily report with given date
        /// </summary>
        public DailyReport CopyDailyReport(DateTime date, DailyReport dailyReport)
        {
            // A null source throws ArgumentNullException, unlike the Add methods, which return
            // null when a report is missing.
            if (dailyReport == null) throw new ArgumentNullException("dailyReport");
            // The copy constructor receives the new date; the new report then gets its own ID by
            // the same minimum rule as AddDailyReport.
            DailyReport newDailyReport = new DailyReport(dailyReport, date);
            newDailyReport.ObjectState = ObjectState.Added;
            int id = 0;
            if (DailyReports.Any())
            {
                if (DailyReports.Min(x => x.ID) < id)
                    id = DailyReports.Min(x => x.ID);
            }
            id--;
            newDailyReport.ID = id;
            // The copied rows belong to the new report and get temporary IDs of their own, one
            // below the smallest of their kind, as AddWorker and the other Add methods give.
            AdoptCopies(newDailyReport.Workers, DailyReports.SelectMany(x => x.Workers), id);
            AdoptCopies(newDailyReport.WorkItems, DailyReports.SelectMany(x => x.WorkItems), id);
            AdoptCopies(newDailyReport.MachineOperations, DailyReports.SelectMany(x => x.MachineOperations), id);
            AdoptCopies(newDailyReport.MaterialDeliveries, DailyReports.SelectMany(x => x.MaterialDeliveries), id);
            // The new report joins DailyReports only after its rows are renumbered, so the
            // minimums AdoptCopies scans cover the other reports' rows and not the copies' own
            // IDs.
            DailyReports.Add(newDailyReport);
            return newDailyReport;
        }

        /// <summary>
        /// The start ID is computed once before the loop and then counted down, so the copies get
        /// consecutive IDs; with existing worker IDs 2, -1 and -3, three copied workers get -4, -5
        /// and -6. Each copy is tied to the new report through DailyReportID.
        /// </summary>
        private static void AdoptCopies<T>(List<T> copies, IEnumerable<T> existing, int dailyReportID) where T : DailyReportItem
        {
            int id = NextTemporaryID(existing.Select(x => x.ID));
            foreach (T copy in copies)
            {
                copy.ID = id--;
                copy.DailyReportID = dailyReportID;
            }
        }

        /// <summary>
        /// One below the smallest of the IDs, or -1 when none is negative.
        /// </summary>
        internal static int NextTemporaryID(IEnumerable<int> ids)
        {
            // DefaultIfEmpty(0) keeps Min from throwing on an empty sequence; the set 4, -2, -5
            // gives -6, the set 4, 9 gives -1, and an empty sequence gives -1.
            return Math.Min(0, ids.DefaultIfEmpty(0).Min()) - 1;
        }


        /// <summary>
        /// Delete daily report
        /// </summary>
        /// <param name="id"></param>
        public void DeleteDailyReport(int id)
        {
            // An Added report is removed along with all its rows; any other is only marked
            // Deleted, and its workers, work items and other rows keep their own states.
            var dailyReport = DailyReports.FirstOrDefault(x => x.ID == id);
            if (dailyReport != null)
            {
                if (dailyReport.ObjectState == ObjectState.Added)
                {
                    DailyReports.Remove(dailyReport);
                }
                else
                {
                    dailyReport.ObjectState = ObjectState.Deleted;
                }
            }
        }


        /// <summary>
        /// Add a worker to daily report
        /// </summary>
        /// <param name="dailyReportID"></param>
        public Worker AddWorker(int dailyReportID, Worker lastWorker)
        {
            Worker worker = new Worker();
            // Only the company carries over from lastWorker.
            if (lastWorker != null)
            {
                worker.Company = lastWorker.Company;
            }
            worker.ObjectState = ObjectState.Added;
            int id = 0;
            var dailyReport = DailyReports.FirstOrDefault(x => x.ID == dailyReportID);
            // The report is looked up first; if no report has dailyReportID, the method returns
            // null and nothing is added.
            if (dailyReport == null) return null;
            if (DailyReports != null)
            {
                // The minimum is taken over the workers of every report, so worker IDs stay unique
                // across reports; with workers -1 and -2 in one report and -4 in another, the new
                // worker gets -5, whichever report it joins.
                foreach (DailyReport item in DailyReports)
                {
                    if (item.Workers != null)
                    {
                        foreach (Worker existingWorker in item.Workers)
                        {
                            if (existingWorker.ID < id)
                                id = existingWorker.ID;
                        }
                    }
                }
            }
            id--;
            worker.ID = id;
            dailyReport.Workers.Add(worker);
            worker.DailyReportID = dailyReportID;
            return worker;
        }


        /// <summary>
        /// Delete worker
        /// </summary>
        /// <param name="id"></param>
        public void DeleteWorker(int id)
        {
            // The report is found by asking each one whether its Workers hold the ID, and the
            // first such report is used; every report's Workers must be non-null for this search.
            var dailyReport = DailyReports.FirstOrDefault(x => x.Workers.Any(y => y.ID == id));

            if (dailyReport != null)
            {
                var worker = dailyReport.Workers.FirstOrDefault(x => x.ID == id);
                if (worker != null)
                {
                    // An Added worker is removed outright, and a stored one is marked Deleted,
                    // which keeps it in the report for SynchronizationRequired to see.
                    if (worker.ObjectState == ObjectState.Added)
                    {
                        dailyReport.Workers.Remove(worker);
                    }
                    else
                    {
                        worker.ObjectState = ObjectState.Deleted;
                    }
                }
            }
        }


        /// <summary>
        /// Add a work item to daily report
        /// </summary>
        /// <param name="dailyReportID"></param>
        public WorkItem AddWorkItem(int dailyReportID, WorkItem lastWorkItem)
        {
            WorkItem workItem = new WorkItem();
            // Company, location and WBS item carry over from the previous work item.
            if (lastWorkItem != null)
            {
                workItem.Company = lastWorkItem.Company;
                workItem.Location = lastWorkItem.Location;
                workItem.WBSItem = lastWorkItem.WBSItem;
            }
            workItem.ObjectState = ObjectState.Added;
            int id = 0;
            var dailyReport = DailyReports.FirstOrDefault(x => x.ID == dailyReportID);
            if (dailyReport == null) return null;
            if (DailyReports != null)
            {
                // As in AddWorker, the minimum runs across the work items of all reports.
                foreach (DailyReport item in DailyReports)
                {
                    if (item.WorkItems != null)
                    {
                        foreach (WorkItem work in item.WorkItems)
                        {
                            if (work.ID < id)
                                id = work.ID;
                        }
                    }
                }
            }
            id--;
            workItem.ID = id;
            workItem.DailyReportID = dailyReportID;
            dailyReport.WorkItems.Add(workItem);
            return workItem;
        }


        /// <summary>
        /// Delete work item
        /// </summary>
        /// <param name="id"></param>
        public void DeleteWorkItem(int id)
        {
            // The same search and state rule as DeleteWorker, applied to WorkItems.
            var dailyReport = DailyReports.FirstOrDefault(x => x.WorkItems.Any(y => y.ID == id));

            if (dailyReport != null)
            {
                var workItem = dailyReport.WorkItems.FirstOrDefault(x => x.ID == id);
                if (workItem != null)
                {
                    if (workItem.ObjectState == ObjectState.Added)
                    {
                        dailyReport.WorkItems.Remove(workItem);
                    }
                    else
                    {
                        workItem.ObjectState = ObjectState.Deleted;
                    }
                }
            }
        }


        /// <summary>
        /// Add a Material delivery to daily report
        /// </summary>
        /// <param name="dailyReportID"></param>
        public MaterialDelivery AddMaterialDelivery(int dailyReportID, MaterialDelivery lastMaterialDelivery)
        {
            MaterialDelivery materialDelivery = new MaterialDelivery();
            if (lastMaterialDelivery != null)
            {
                // Only the company carries over from the previous delivery.
                materialDelivery.Company = lastMaterialDelivery.Company;
            }
            materialDelivery.ObjectState = ObjectState.Added;
            int id = 0;
            var dailyReport = DailyReports.FirstOrDefault(x => x.ID == dailyReportID);
            if (dailyReport == null) return null;
            if (DailyReports != null)
            {
                // The minimum runs across the material deliveries of all reports.
                foreach (DailyReport item in DailyReports)
                {
                    if (item.MaterialDeliveries != null)
                    {
                        foreach (MaterialDelivery delivery in item.MaterialDeliveries)
                        {
                            if (delivery.ID < id)
                                id = delivery.ID;
                        }
                    }
                }
            }
            id--;
            materialDelivery.ID = id;
            materialDelivery.DailyReportID = dailyReportID;
            dailyReport.MaterialDeliveries.Add(materialDelivery);
            return materialDelivery;
        }


        /// <summary>
        /// Delete material delivery
        /// </summary>
        /// <param name="id"></param>
        public void DeleteMaterialDelivery(int id)
        {
            // The same search and state rule as DeleteWorker, applied to MaterialDeliveries.
            var dailyReport = DailyReports.FirstOrDefault(x => x.MaterialDeliveries.Any(y => y.ID == id));

            if (dailyReport != null)
            {
                var materialDelivery = dailyReport.MaterialDeliveries.FirstOrDefault(x => x.ID == id);
                if (materialDelivery != null)
                {
                    if (materialDelivery.ObjectState == ObjectState.Added)
                    {
                        dailyReport.MaterialDeliveries.Remove(materialDelivery);
                    }
                    else
                    {
                        materialDelivery.ObjectState = ObjectState.Deleted;
                    }
                }
            }
        }


        /// <summary>
        /// Add a machine operation to daily report
        /// </summary>
        /// <param name="dailyReportID"></param>
        public MachineOperation AddMachineOperation(int dailyReportID, MachineOperation lastMachineOperation)
        {
            MachineOperation machineOperation = new MachineOperation();
            // Company and machine carry over from the previous operation; Number and Hours start
            // at 1 and 8 in every new operation, whether or not a previous one is given.
            if (lastMachineOperation != null)
            {
                machineOperation.Company = lastMachineOperation.Company;
                machineOperation.Machine = lastMachineOperation.Machine;
            }
            machineOperation.ObjectState = ObjectState.Added;
            machineOperation.Number = 1;
            machineOperation.Hours = 8;
            int id = 0;
            var dailyReport = DailyReports.FirstOrDefault(x => x.ID == dailyReportID);
            if (dailyReport == null) return null;
            if (DailyReports != null)
            {
                foreach (DailyReport item in DailyReports)
                {
                    if (item.MachineOperations != null)
                    {
                        // The minimum runs across the machine operations of all reports.
                        foreach (MachineOperation operation in item.MachineOperations)
                        {
                            if (operation.ID < id)
                                id = operation.ID;
                        }
                    }
                }
            }
            id--;
            machineOperation.ID = id;
            machineOperation.DailyReportID = dailyReportID;
            dailyReport.MachineOperations.Add(machineOperation);
            return machineOperation;
        }


        /// <summary>
        /// Delete machine operation
        /// </summary>
        /// <param name="id"></param>
        public void DeleteMachineOperation(int id)
        {
            // The same search and state rule as DeleteWorker, applied to MachineOperations.
            var dailyReport = DailyReports.FirstOrDefault(x => x.MachineOperations.Any(y => y.ID == id));

            if (dailyReport != null)
            {
                var machineOperation = dailyReport.MachineOperations.FirstOrDefault(x => x.ID == id);
                if (machineOperation != null)
                {
                    if (machineOperation.ObjectState == ObjectState.Added)
                    {
                        dailyReport.MachineOperations.Remove(machineOperation);
                    }
                    else
                    {
                        machineOperation.ObjectState = ObjectState.Deleted;
                    }
                }
            }
        }

        /// <summary>
        /// Deficiencies list
        /// </summary>
        public List<Deficiency> Deficiencies { get; set; }


        /// <summary>
        /// Add a deficiency to list
        /// </summary>
        /// <returns></returns>
        public Deficiency AddDeficiency(Deficiency lastDeficiency)
        {
            Deficiency deficiency = new Deficiency();
            if (lastDeficiency != null)
            {
                deficiency.DeficiencyType = lastDeficiency.DeficiencyType;
                deficiency.Location = lastDeficiency.Location;
                deficiency.WBSItem = lastDeficiency.WBSItem;
                deficiency.Status = lastDeficiency.Status;

                deficiency.Deadline = lastDeficiency.Deadline;
            }
            else
            {
                deficiency.Status = DeficiencyStatuses.FirstOrDefault();
                deficiency.DeficiencyType = DeficiencyTypes.FirstOrDefault();
            }
            deficiency.ObjectState = ObjectState.Added;
            int id = 0;
            // Deficiency IDs are counted within Deficiencies alone.
            if (Deficiencies.Any())
            {
                if (Deficiencies.Min(x => x.ID) < id)
                    id = Deficiencies.Min(x => x.ID);
            }
            id--;
            deficiency.ID = id;
            Deficiencies.Add(deficiency);
            return deficiency;
        }


        /// <summary>
        /// Delete deficiency
        /// </summary>
        /// <param name="id"></param>
        public void DeleteDeficiency(int id)
        {
            // Only the deficiency's own state changes; nothing that points at it is touched.
            var deficiency = Deficiencies.FirstOrDefault(x => x.ID == id);
            if (deficiency != null)
            {
                if (deficiency.ObjectState == ObjectState.Added)
                {
                    Deficiencies.Remove(deficiency);
                }
                else
                {
                    deficiency.ObjectState = ObjectState.Deleted;
                }
            }
        }


        /// <summary>
        /// List of photos
        /// </summary>
        public List<Photo> Photos { get; set; }


        /// <summary>
        /// Add photo to list from file
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="lastPhoto"></param>
        /// <returns></returns>
        public Photo AddPhotoFromFile(string filename, Photo lastPhoto)
        {
            // Returns null, adding nothing, when the source file does not exist.
            if (!Globals.Instance.Tools.FileExists(filename)) return null;
            
            string name = System.IO.Path.GetFileName(filename);
            Guid guid;
            // If the file name itself parses as a GUID, that GUID is reused as the photo's
            // identity; otherwise a new one is made. A file already stored under Settings.FilePath
            // is named by its GUID, so adding it again yields the same path and skips the copy
            // below.
            if (!Guid.TryParse(name, out guid))
            {
                guid = Guid.NewGuid();
            }

            // The stored path is Settings.FilePath with the GUID text appended directly, with no
            // separator added; DeletePhoto builds the same form.
            string newFilename = Settings.FilePath + guid.ToString();
            if (filename != newFilename)
            {
                // Any file already at the target path is deleted before copying, so the copy never
                // meets an existing file.
                if (Globals.Instance.Tools.FileExists(newFilename))
                {
                    Globals.Instance.Tools.DeleteFile(newFilename);
                }
                Globals.Instance.Tools.CopyFile(filename, newFilename);
            }

            Photo photo = new Photo()
            {
                PhotoTaken = DateTime.Now
            };
            // PhotoTaken defaults to now, but when a previous photo is given, its time is taken
            // instead, along with its location, author and WBS item.
            if (lastPhoto != null)
            {
                photo.Location = lastPhoto.Location;
                photo.PhotoTaken = lastPhoto.PhotoTaken;
                photo.PhotoTakenBy = lastPhoto.PhotoTakenBy;
                photo.PhotoTakenByID = lastPhoto.PhotoTakenByID;
                photo.WBSItem = lastPhoto.WBSItem;
            }

            photo.ObjectState = ObjectState.Added;
            photo.GUID = guid;
            // Photo IDs are counted within Photos alone.
            int id = 0;
            if (Photos.Any())
            {
                if (Photos.Min(x => x.ID) < id)
                    id = Photos.Min(x => x.ID);
            }
            id--;
            photo.ID = id;
            Photos.Add(photo);
            return photo;
        }


        /// <summary>
        /// Delete photo
        /// </summary>
        /// <param name="id"></param>
        public void DeletePhoto(int id)
        {
            var photo = Photos.FirstOrDefault(x => x.ID == id);
            if (photo != null)
            {
                // The stored file is deleted before the state check, so even a photo that stays in
                // the list marked Deleted loses its file at once.
                var filename = Settings.FilePath + photo.GUID.ToString();
                Globals.Instance.Tools.DeleteFile(filename);
                if (photo.ObjectState == ObjectState.Added)
                {
                    Photos.Remove(photo);
                }
                else
                {
                    photo.ObjectState = ObjectState.Deleted;
                }
            }
            // The photo ID is removed from every daily report's and every deficiency's Photos
            // collection, even when no photo with that ID was found.
            foreach (DailyReport item in DailyReports)
            {
                if (item.Photos.Contains(id))
                {
                    item.Photos.Remove(id);
                }
            }

            foreach (Deficiency item in Deficiencies)
            {
                if (item.Photos.Contains(id))
                {
                    item.Photos.Remove(id);
                }
            }
        }


        /// <summary>
        /// QCLists added to project
        /// </summary>
        public List<QCList> QCLists { get; set; }


        /// <summary>
        /// Add a QCList to project
        /// </summary>
        /// <param name="phase">QC Phase</param>
        /// <param name="trade">QC Trade</param>
        /// <returns></returns>
        public QCList AddQCList(QCPhase phase, QCTrade trade)
        {
            // The ID is counted within QCLists alone; phase and trade are the only values taken
            // from the arguments.
            QCList qcList = new QCList();
            qcList.ObjectState = ObjectState.Added;
            int id = 0;
            if (QCLists.Any())
            {
                if (QCLists.Min(x => x.ID) < id)
                    id = QCLists.Min(x => x.ID);
            }
            id--;
            qcList.ID = id;
            QCLists.Add(qcList);
            qcList.QCPhase = phase;
            qcList.QCTrade = trade;
            return qcList;
        }


        /// <summary>
        /// Delete QCList
        /// </summary>
        /// <param name="id"></param>
        public void DeleteQCList(int id)
        {
            // An Added QC list is dropped together with its items; any other is marked Deleted.
            var qcList = QCLists.FirstOrDefault(x => x.ID == id);
            if (qcList != null)
            {
                if (qcList.ObjectState == ObjectState.Added)
                {
                    QCLists.Remove(qcList);
                }
                else
                {
                    qcList.ObjectState = ObjectState.Deleted;
                }
            }
        }


        /// <summary>
        /// Add a item to quality control list
        /// </summary>
        public QCItem AddQCItem(int qcListID)
        {
            QCItem qcItem = new QCItem();
            qcItem.ObjectState = ObjectState.Added;
            int id = 0;
            var qcList = QCLists.FirstOrDefault(x => x.ID == qcListID);
            // Returns null when no QC list has qcListID; otherwise the ID is one below the minimum
            // over the items of every QC list, as AddWorker does across reports.
            if (qcList == null) return null;
            if (QCLists != null)
            {
                foreach (QCList item in QCLists)
                {
                    if (item.QCItems != null)
                    {
                        foreach (QCItem existingQCItem in item.QCItems)
                        {
                            if (existingQCItem.ID < id)
                                id = existingQCItem.ID;
                        }
                    }
                }
            }
            id--;
            qcItem.ID = id;
            qcList.QCItems.Add(qcItem);
            qcItem.QCListID = qcListID;
            return qcItem;
        }


        /// <summary>
        /// Delete qc item
        /// </summary>
        /// <param name="id"></param>
        public void DeleteQCItem(int id)
        {
            // The same search and state rule as DeleteWorker, applied to the items of each QC
            // list.
            var qcList = QCLists.FirstOrDefault(x => x.QCItems.Any(y => y.ID == id));

            if (qcList != null)
            {
                var qcItem = qcList.QCItems.FirstOrDefault(x => x.ID == id);
                if (qcItem != null)
                {
                    if (qcItem.ObjectState == ObjectState.Added)
                    {
                        qcList.QCItems.Remove(qcItem);
                    }
                    else
                    {
                        qcItem.ObjectState = ObjectState.Deleted;
                    }
                }
            }
        }

        public bool DailyReportsLoaded;
        public bool DeficienciesLoaded;
        public bool PhotosLoaded;
        public bool DrawingsLoaded;
        public bool QCListsLoaded;

        /// <summary>
        /// Every list but DrawingKinds starts empty rather than null, so the add, find and delete
        /// methods can use them before any data is loaded.
        /// </summary>
        public Data()
        {
            DailyReports = new List<DailyReport>();
            Deficiencies = new List<Deficiency>();
            Drawings = new List<Drawing>();
            Photos = new List<Photo>();
            QCLists = new List<QCList>();
            DeficiencyTypes = new List<DeficiencyType>();
            DeficiencyStatuses = new List<DeficiencyStatus>();
            QCPhases = new List<QCPhase>();
            QCTrades = new List<QCTrade>();
            WBSItems = new List<WBSItem>();
            Machines = new List<Machine>();
            Companies = new List<Company>();
            Employees = new List<Employee>();
        }

        /// <summary>
        /// True when any daily report, deficiency, photo, QC list, machine or WBS item, or any child
        /// entry of a report, any deficiency causer or QC item, is not Unchanged.
        /// </summary>
        public bool SynchronizationRequired
        {
            get
            {
                // The first test covers the top-level records; the WBS tree is flattened with
                // GetAllWBSItems so that a changed sub-item counts as well.
                if (
                    (
                        DailyReports != null &&
                        DailyReports.Any(x => x.ObjectState != ObjectState.Unchanged)
                    ) ||
                    (
                        Deficiencies != null &&
                        Deficiencies.Any(x => x.ObjectState != ObjectState.Unchanged)
                    ) ||
                    (
                        Photos != null &&
                        Photos.Any(x => x.ObjectState != ObjectState.Unchanged)
                    ) ||
                    (
                        Machines != null &&
                        Machines.Any(x => x.ObjectState != ObjectState.Unchanged)
                    ) ||
                    (
                        WBSItems != null &&
                        GetAllWBSItems().Any(x => x.ObjectState != ObjectState.Unchanged)
                    )
                )
                {
                    return true;
                }


                // A report can be Unchanged while its rows are not, so each row list is checked in
                // turn; an Unchanged report holding one Added worker makes this return true. Null
                // row lists are skipped.
                if (DailyReports != null)
                {
                    foreach (var dailyReport in DailyReports)
                    {
                        if (dailyReport.MachineOperations != null)
                        {
                            if (dailyReport.MachineOperations.Any(x => x.ObjectState != ObjectState.Unchanged)) return true;
                        }
                        if (dailyReport.MaterialDeliveries != null)
                        {
                            if (dailyReport.MaterialDeliveries.Any(x => x.ObjectState != ObjectState.Unchanged)) return true;
                        }
                        if (dailyReport.Workers != null)
                        {
                            if (dailyReport.Workers.Any(x => x.ObjectState != ObjectState.Unchanged)) return true;
                        }
                        if (dailyReport.WorkItems != null)
                        {
                            if (dailyReport.WorkItems.Any(x => x.ObjectState != ObjectState.Unchanged)) return true;
                        }
                    }
                }

                // Deficiency causers are reached only through their deficiency, so each
                // deficiency's causers are checked here.
                if (Deficiencies != null)
                {
                    foreach (var deficiency in Deficiencies)
                    {
                        if (deficiency.DeficiencyCausers != null)
                        {
                            if (deficiency.DeficiencyCausers.Any(x => x.ObjectState != ObjectState.Unchanged)) return true;
                        }
                    }
                }

                if (QCLists != null)
                {
                    // Each QC list is tested together with its items, and the first changed one
                    // ends the search.
                    foreach (var qcList in QCLists)
                    {
                        if (qcList.ObjectState != ObjectState.Unchanged) return true;
                        if (qcList.QCItems != null)
                        {
                            if (qcList.QCItems.Any(x => x.ObjectState != ObjectState.Unchanged)) return true;
                        }
                    }
                }

                // Reached only when every record checked above is Unchanged.
                return false;
            }
        }
    }
}
