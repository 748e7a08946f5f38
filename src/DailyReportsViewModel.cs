/*
 * Backs the daily report list: it keeps every non-deleted report in a private list and shows,
 * newest first, those that pass three filters: search text over work item descriptions, a company
 * and a WBS item. Every filter setter calls Search, which rebuilds the visible collection through
 * FilterDelegate, and FilterDelegate reads per-day filter data from a cache that editing and
 * removing a report evict. Adding and copying open a modal date picker, refuse a day already
 * taken, then insert the new report, select it and open its editor. Changing the selection
 * re-evaluates the edit, remove and copy commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using CMSMobile.Helpers.Tools;
using Xamarin.Forms;
using CMSMobile.Helpers;
using CMSMobile.Helpers.Controls;

namespace CMSMobile
{
    public class DailyReportsViewModel : ProjectViewModelBase
    {
        readonly Data _data;
        readonly List<DailyReport> _allDailyReports;
        /// <summary>
        /// Filter data per report, keyed by Day. This relies on there being at most one report per
        /// day, which the add and copy handlers enforce.
        /// </summary>
        readonly Dictionary<DateTime, CacheItem> _cache = new Dictionary<DateTime, CacheItem>();
        private DailyReport _selectedDailyReport;
        private string _searchText;

        public DailyReportsViewModel()
        {
            _data = Globals.Instance.Data;

            // Deleted reports are dropped once here. _allDailyReports is the source that every
            // Search filters from, so add, copy and remove keep it in step with the visible
            // collection.
            _allDailyReports = _data.DailyReports == null ? new List<DailyReport>() :
                _data.DailyReports
                     .Where(x => x.ObjectState != ObjectState.Deleted)
                     .OrderByDescending(x => x.Day)
                     .ToList();

            DailyReports.AddRange(_allDailyReports);

            #region prepare filter companies and wbs items

            // The empty item comes first, and it is selected below, so the screen starts with no
            // company filter; the WBS picker is built the same way.
            FilterCompanies = new List<PickerItemBase>
            {
                new EmptyPickerItem()
            };

            foreach (Company company in _data.Companies)
            {
                FilterCompanies.Add(new PickerItem<Company>(company));
            }

            // Setting the pickers runs Search before the commands exist. This is harmless because
            // no report is selected yet, so Search's reset to null never enters the setter body
            // that calls ChangeCanExecute.
            SelectedCompany = FilterCompanies.First();

            FilterWBSItems = new List<PickerItemBase>
            {
                new EmptyPickerItem()
            };

            foreach (WBSItem wbsItem in _data.GetAllWBSItems().Where(x => x.ObjectState != ObjectState.Deleted))
            {
                FilterWBSItems.Add(new PickerItem<WBSItem>(wbsItem));
            }

            SelectedWBSItem = FilterWBSItems.First();

            #endregion

            OKCommand = new Command(param => OKCommandExecute());
            AddDailyReportCommand = new Command(param => AddDailyReportCommandExecute());
            CopyDailyReportCommand = new Command(param => CopyDailyReportCommandExecute(),
                                                 param => CopyDailyReportCommandCanExecute);  
            EditDailyReportCommand = new Command(param => EditDailyReportCommandExecute(),
                                                 param => EditDailyReportCommandCanExecute);
            RemoveDailyReportCommand = new Command(param => RemoveDailyReportCommandExecute(),
                                                   param => RemoveDailyReportCommandCanExecute);
        }

        public ObservableCollection<DailyReport> DailyReports { get; } = new ObservableCollection<DailyReport>();

        public DailyReport SelectedDailyReport
        {
            get { return _selectedDailyReport; }

            set
            {
                if (_selectedDailyReport != value)
                {
                    _selectedDailyReport = value;

                    OnPropertyChanged("SelectedDailyReport");

                    // Edit, remove and copy all need a selected report, so their enabled state is
                    // refreshed on every change, including a reset to null by Search or by remove.
                    EditDailyReportCommand.ChangeCanExecute();
                    RemoveDailyReportCommand.ChangeCanExecute();
                    CopyDailyReportCommand.ChangeCanExecute();

                    this.ScrollToItem(_selectedDailyReport);
                }
            }
        }

        public List<PickerItemBase> FilterCompanies { get; }
        private PickerItemBase _selectedCompany;
        public PickerItemBase SelectedCompany
        {
            get
            {
                return _selectedCompany;
            }

            set
            {
                if (_selectedCompany != value)
                {
                    _selectedCompany = value;

                    OnPropertyChanged("SelectedCompany");

                    // Each filter change refilters the whole list at once, so the visible reports
                    // match the current company, WBS item and search text.
                    Search();
                }
            }
        }

        public List<PickerItemBase> FilterWBSItems { get; }
        private PickerItemBase _selectedWBSItem = null;
        public PickerItemBase SelectedWBSItem
        {
            get
            {
                return _selectedWBSItem;
            }

            set
            {
                if (_selectedWBSItem != value)
                {
                    _selectedWBSItem = value;

                    OnPropertyChanged("SelectedWBSItem");

                    Search();
                }
            }
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    OnPropertyChanged("SearchText");

                    Search();
                }
            }
        }

        public Command OKCommand { get; }
        private void OKCommandExecute()
        {
            Navigation.Pop();
        }

        public Command AddDailyReportCommand { get; }
        private void AddDailyReportCommandExecute()
        {
            DateTime start = DateTime.Today;

            // The picker proposes the day after the newest visible report. If the newest listed
            // report is on a Monday, it opens on Tuesday, and with nothing listed it opens on
            // today. Only reports that pass the filters count here.
            if (DailyReports.Any())
            {
                start = DailyReports.Max(x => x.Day).AddDays(1);
            }

            DatePickerViewModel vm = new DatePickerViewModel(start);
            Page page = ViewFactory.CreatePage(vm);

            vm.DateSelected += (sender, e) =>
            {
                // do not add if daily report with this date already existst
                foreach (DailyReport r in _data.DailyReports)
                {
                    // The check compares the chosen calendar date against every report in the
                    // shared data. On a match the picker stays open with an error, so another date
                    // can be chosen.
                    if (r.Day == vm.SelectedDate.Date)
                    {
                        vm.DisplayError(Localize.GetString("DailyReportExists"));

                        return;
                    }
                }

                Navigation.PopModal();

                DailyReport newDailyReport = _data.AddDailyReport(vm.SelectedDate.Date, SelectedDailyReport);
                _allDailyReports.Add(newDailyReport);

                // A new report enters the visible list only if it passes the current filters. It is
                // selected either way, so the editor opens on it.
                if (FilterDelegate(newDailyReport))
                {
                    // It takes its place in the newest-first order that Search gives.
                    DailyReports.Insert(DailyReports.Count(x => x.Day >= newDailyReport.Day), newDailyReport);
                }
                // Selecting the report also enables the edit command, so the check below passes
                // and the editor opens right away.
                SelectedDailyReport = newDailyReport;

                if (EditDailyReportCommand.CanExecute(null))
                {
                    EditDailyReportCommand.Execute(null);
                }
            };

            Navigation.PushModal(page);
        }

        public Command CopyDailyReportCommand { get; }
        private void CopyDailyReportCommandExecute()
        {
            DateTime start = DateTime.Today;

            if (DailyReports.Any())
            {
                start = DailyReports.Max(x => x.Day).AddDays(1);
            }

            DatePickerViewModel vm = new DatePickerViewModel(start);
            Page page = ViewFactory.CreatePage(vm);

            vm.DateSelected += (sender, e) =>
            {
                // do not add if daily report with this date already existst
                foreach (DailyReport r in _data.DailyReports)
                {
                    if (r.Day == vm.SelectedDate.Date)
                    {

                        vm.DisplayError(Localize.GetString("DailyReportExists"));

                        return;
                    }
                }

                Navigation.PopModal();

                // The selected report is passed as the source of the copy. The command's
                // can-execute check ensures that one exists when the picker is opened.
                DailyReport newDailyReport = _data.CopyDailyReport(vm.SelectedDate.Date, SelectedDailyReport);
                // Adding the report to _allDailyReports lets later Search calls keep it. The
                // insert index counts the visible days that are not earlier: with days 12, 10 and
                // 9 shown, a copy for day 11 counts one, so it goes to index 1, giving 12, 11, 10,
                // 9.
                _allDailyReports.Add(newDailyReport);

                // Unlike add, the copy is always shown and selected, whatever the filters, in its
                // place in the newest-first order.
                DailyReports.Insert(DailyReports.Count(x => x.Day >= newDailyReport.Day), newDailyReport);
                OnPropertyChanged("DailyReports");
                SelectedDailyReport = newDailyReport;

                if (EditDailyReportCommand.CanExecute(null))
                {
                    EditDailyReportCommand.Execute(null);
                }
            };

            Navigation.PushModal(page);
        }
        private bool CopyDailyReportCommandCanExecute
        {
            get
            {
                return SelectedDailyReport != null;
            }
        }

        public Command EditDailyReportCommand { get; }
        private void EditDailyReportCommandExecute()
        {
            var viewModel = new DailyReportViewModel(_selectedDailyReport);

            Page page = ViewFactory.CreatePage(viewModel);
            Navigation.Push(page);

            // The report is handed to the editor, and its cache entry is dropped so that the next
            // FilterDelegate call for that day rebuilds descriptions and IDs from the report's
            // current content.
            if (_cache.ContainsKey(_selectedDailyReport.Day))
            {
                _cache.Remove(_selectedDailyReport.Day);
            }
        }
        private bool EditDailyReportCommandCanExecute
        {
            get
            {
                return _selectedDailyReport != null;
            }
        }

        public Command RemoveDailyReportCommand { get; }
        private void RemoveDailyReportCommandExecute()
        {
            // Nothing changes unless the user confirms. The cache entry is evicted, and the report
            // is deleted from data and from both lists, before the selection is cleared, because
            // each of those steps reads _selectedDailyReport.
            this.DisplayQuestion(Localize.GetString("RemoveDailyReportQuestion"), (result) =>
            {
                if (result)
                {
                    if (_cache.ContainsKey(_selectedDailyReport.Day))
                    {
                        _cache.Remove(_selectedDailyReport.Day);
                    }

                    _data.DeleteDailyReport(_selectedDailyReport.ID);
                    DailyReports.Remove(_selectedDailyReport);
                    _allDailyReports.Remove(_selectedDailyReport);
                    OnPropertyChanged("DailyReports");
                    SelectedDailyReport = null;
                }
            });
        }
        private bool RemoveDailyReportCommandCanExecute
        {
            get
            {
                return _selectedDailyReport != null;
            }
        }

        private void Search()
        {
            // DailyReports is get-only, so it is refilled in place. A selected report that no
            // longer passes the filters is deselected below, which also disables edit, remove and
            // copy.
            DailyReports.Clear();
            DailyReports.AddRange(_allDailyReports.Where(FilterDelegate).OrderByDescending(x => x.Day));

            if (!DailyReports.Contains(SelectedDailyReport))
            {
                SelectedDailyReport = null;
            }
        }

        private bool FilterDelegate(DailyReport dailyReport)
        {
            CacheItem cache;

            // Filter data is built at most once per day and reused until edit or remove evicts it.
            if (_cache.ContainsKey(dailyReport.Day))
            {
                cache = _cache[dailyReport.Day];
            }
            else
            {
                cache = GetCacheItem(dailyReport);
                _cache[dailyReport.Day] = cache;
            }

            // The search is a case-insensitive substring match against work item descriptions, and
            // null descriptions are skipped. Searching "pipe" matches "Replace Pipes", and a
            // report with no work items fails any non-blank search.
            if (!string.IsNullOrWhiteSpace(_searchText))
            {
                string lowered = _searchText.ToLower();

                if (!cache.ReportDescriptions.Any(x => x != null && x.ToLower().Contains(lowered)))
                {
                    return false;
                }
            }

            // A null or empty picker item means no company filter. Otherwise the company must
            // appear among the company IDs of the report's work items or workers. All three
            // filters must pass for a report to be shown.
            if (SelectedCompany != null && !(SelectedCompany is EmptyPickerItem) &&
                !cache.ReportCompanyIDs.Any(x => x == (SelectedCompany as PickerItem<Company>).Item.ID))
            {
                return false;
            }

            // The WBS filter checks work item IDs only, as collected by GetCacheItem.
            if (SelectedWBSItem != null && !(SelectedWBSItem is EmptyPickerItem) &&
                !cache.ReportWBSItemIDs.Any(x => x == (SelectedWBSItem as PickerItem<WBSItem>).Item.ID))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes descriptions from work items, company IDs from both work items and workers, and
        /// WBS IDs from work items, skipping entries that have no ID. Union drops duplicates, so
        /// work item companies 3 and 5 with worker companies 5 and 7 give 3, 5, 7.
        /// </summary>
        private CacheItem GetCacheItem(DailyReport report)
        {
            CacheItem cache = new CacheItem();

            cache.ReportDescriptions = report.WorkItems.Select(x => x.Description).ToList();
            cache.ReportCompanyIDs = report.WorkItems.Where(x => x.CompanyID.HasValue).Select(x => x.CompanyID.Value).ToList().Union( 
                                      report.Workers.Where(x => x.CompanyID.HasValue).Select(x => x.CompanyID.Value).ToList()).ToList(); 
            cache.ReportWBSItemIDs = report.WorkItems.Where(x => x.WBSItemID.HasValue).Select(x => x.WBSItemID.Value).ToList();            
                                               
            return cache;
        }

        /// <summary>
        /// Holds one report's precomputed filter inputs, so that a Search does not walk every
        /// report's work items and workers again.
        /// </summary>
        private class CacheItem
        {
            public List<string> ReportDescriptions;
            public List<int> ReportCompanyIDs;
            public List<int> ReportWBSItemIDs;
        }
    }
}
