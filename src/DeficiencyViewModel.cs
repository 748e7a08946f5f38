/*
 * Edits one Deficiency. The constructor builds picker lists for status, type and WBS item from the
 * shared Data and preselects the entries whose items match the deficiency. From then on, picker
 * selections are written straight back onto it. Causers are wrapped in DeficiencyCauserViewModel
 * items. Adding one goes through a modal company picker and either revives a Deleted causer or
 * creates a New one with a temporary ID. Removing one either drops a New causer or marks it
 * Deleted. The deficiency's PropertyChanged handler is attached in the constructor and detached in
 * OKCommandExecute, and until then it marks the deficiency Modified unless it is New or Deleted.
 */
using CMSMobile.Helpers.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace CMSMobile
{
    public class DeficiencyViewModel : ProjectViewModelBase
    {
        #region Private Fields

        private readonly Data data;
        private PickerItemBase _selectedDeficiencyStatus;
        private PickerItemBase _selectedDeficiencyType;
        private PickerItemBase _selectedWBSItem;
        private DeficiencyCauserViewModel _selectedCauserVM;
        /// <summary>
        /// Holds the photo returned by the previous AddPhotoFromFile call; it is passed into the
        /// next call and kept for the life of this view model.
        /// </summary>
        private Photo _lastPhoto;

        #endregion

        #region Constructors

        public DeficiencyViewModel(Deficiency deficiency)
        {
            data = Globals.Instance.Data;
            Deficiency = deficiency;

            // Existing status
            DeficiencyStatuses = new List<PickerItemBase>();
            // Preselection writes the backing field, not the property, so the setter's write-back
            // to the deficiency is skipped. If no status matches, the picker starts with no
            // selection.
            foreach (DeficiencyStatus status in data.DeficiencyStatuses)
            {
                DeficiencyStatuses.Add(new PickerItem<DeficiencyStatus>(status));

                if (deficiency.Status == status)
                    _selectedDeficiencyStatus = DeficiencyStatuses.Last();
            }

            // Existing causers
            DeficiencyCauserVMs = new ObservableCollection<DeficiencyCauserViewModel>();
            // Causers marked Deleted stay in the deficiency's collection, so they are filtered out
            // here, and the rest are listed by company name.
            IEnumerable<DeficiencyCauser> deficiencyCausers = deficiency.DeficiencyCausers.Where(x => x.ObjectState != ObjectState.Deleted);
            foreach (DeficiencyCauser causer in deficiencyCausers.OrderBy(x => x.Company.Name))
            {
                DeficiencyCauserVMs.Add(new DeficiencyCauserViewModel(causer));
            }

            // Existing deficiency types
            DeficiencyTypes = new List<PickerItemBase>();
            foreach (DeficiencyType type in data.DeficiencyTypes)
            {
                DeficiencyTypes.Add(new PickerItem<DeficiencyType>(type));

                if (Deficiency.DeficiencyType == type)
                    _selectedDeficiencyType = DeficiencyTypes.Last();
            }

            // Existing wbs items
            WBSItems = new List<PickerItemBase>() { new EmptyPickerItem(null) };
            // The list starts with an EmptyPickerItem, which SelectedWBSItem maps to a null
            // WBSItem, and deleted WBS items are left out. When the deficiency has no WBS item
            // nothing matches, so the selection stays null rather than pointing at the empty
            // entry.
            IEnumerable<WBSItem> wbsItems = data.GetAllWBSItems().Where(x => x.ObjectState != ObjectState.Deleted);
            foreach (WBSItem wbsItem in wbsItems)
            {
                WBSItems.Add(new PickerItem<WBSItem>(wbsItem));

                if (Deficiency.WBSItem == wbsItem)
                    _selectedWBSItem = WBSItems.Last();
            }

            // The handler is attached before the default type is assigned below, so any change
            // notification from that assignment goes through it like a user edit.
            deficiency.PropertyChanged += Deficiency_PropertyChanged;

            // Initial selections
            if (SelectedDeficiencyType == null && DeficiencyTypes.Any())
                SelectedDeficiencyType = DeficiencyTypes.First();

            // Photos command
            PhotosCommand = new Command(param => PhotosCommandExecute(), param => PhotosCommandCanExecute);

            // Clear deadline command
            ClearDeadlineCommand = new Command(param => ClearDeadlineCommandExecute(), param => ClearDeadlineCommandCanExecute);

            // Add causer command
            AddCauserCommand = new Command(param => AddCauserCommandExecute());

            // Remove causer command
            RemoveCauserCommand = new Command(param => RemoveCauserCommandExecute(), param => RemoveCauserCommandCanExecute);

            // OK command
            OKCommand = new Command(param => OKCommandExecute());
        }

        #endregion

        #region Public Properties

        public Deficiency Deficiency { get; }

        public List<PickerItemBase> DeficiencyStatuses { get; }

        public PickerItemBase SelectedDeficiencyStatus
        {
            get { return _selectedDeficiencyStatus; }
            set
            {
                if (_selectedDeficiencyStatus != value)
                {
                    _selectedDeficiencyStatus = value;
                    OnPropertyChanged(nameof(SelectedDeficiencyStatus));

                    // A null selection leaves the deficiency's current status unchanged.
                    if (_selectedDeficiencyStatus != null)
                        Deficiency.Status = (_selectedDeficiencyStatus as PickerItem<DeficiencyStatus>).Item;
                }
            }
        }

        public ObservableCollection<DeficiencyCauserViewModel> DeficiencyCauserVMs { get; }

        public DeficiencyCauserViewModel SelectedDeficiencyCauserVM
        {
            get { return _selectedCauserVM; }
            set
            {
                if (_selectedCauserVM != value)
                {
                    _selectedCauserVM = value;
                    OnPropertyChanged(nameof(SelectedDeficiencyCauserVM));

                    // Remove is enabled only while a causer is selected, so its can-execute state
                    // must be refreshed whenever the selection changes.
                    RemoveCauserCommand.ChangeCanExecute();
                }
            }
        }

        public List<PickerItemBase> DeficiencyTypes { get; }

        public PickerItemBase SelectedDeficiencyType
        {
            get { return _selectedDeficiencyType; }
            set
            {
                if (_selectedDeficiencyType != value)
                {
                    _selectedDeficiencyType = value;
                    OnPropertyChanged(nameof(SelectedDeficiencyType));

                    // Unlike the status setter, this has no null guard, so callers must pass an
                    // entry taken from DeficiencyTypes.
                    Deficiency.DeficiencyType = (_selectedDeficiencyType as PickerItem<DeficiencyType>).Item;
                }
            }
        }

        public List<PickerItemBase> WBSItems { get; }

        public PickerItemBase SelectedWBSItem
        {
            get { return _selectedWBSItem; }
            set
            {
                if (_selectedWBSItem != value)
                {
                    _selectedWBSItem = value;

                    // The leading EmptyPickerItem clears the deficiency's WBS item; any other
                    // entry sets its wrapped item.
                    Deficiency.WBSItem = _selectedWBSItem is EmptyPickerItem ? null : (_selectedWBSItem as PickerItem<WBSItem>).Item;
                }
            }
        }

        public Command OKCommand { get; }

        #endregion

        #region Private Methods

        private void OKCommandExecute()
        {
            // The handler is detached before leaving the page so later changes to the deficiency
            // no longer reach this view model.
            Deficiency.PropertyChanged -= Deficiency_PropertyChanged;
            Navigation.Pop();
        }

        #endregion

        #region Photos Command Methods

        public Command PhotosCommand { get; }

        void PhotosCommandExecute()
        {
            // The callback stores each chosen file as a photo and returns the new photo's ID.
            Globals.Instance.Tools.ShowItemPhotos(Deficiency, (string fileName) =>
            {
                _lastPhoto = data.AddPhotoFromFile(fileName, _lastPhoto);
                return _lastPhoto.ID;
            });
        }

        bool PhotosCommandCanExecute => true;

        #endregion

        #region Clear Deadline Command Methods

        public Command ClearDeadlineCommand { get; }

        void ClearDeadlineCommandExecute()
        {
            Deficiency.Deadline = null;
        }

        /// <summary>
        /// Refreshed by Deficiency_PropertyChanged whenever Deadline changes.
        /// </summary>
        bool ClearDeadlineCommandCanExecute => Deficiency.Deadline.HasValue;

        #endregion

        #region Add Causer Command Methods

        public Command AddCauserCommand { get; }

        void AddCauserCommandExecute()
        {
            // Offers only companies without a non-Deleted causer on this deficiency, so a company
            // whose causer was marked Deleted is offered again. For example, with causer A active
            // and causer B Deleted, B's company is listed and A's is not.
            List<Company> companies = data.Companies.Where(x => !Deficiency.DeficiencyCausers.Any(y => y.ObjectState != ObjectState.Deleted && y.Company.ID == x.ID)).OrderBy(x => x.Name).ToList();
            SelectCompanyViewModel viewModel = new SelectCompanyViewModel(companies);
            Page page = ViewFactory.CreatePage(viewModel);

            viewModel.CompanySelected += (sender, e) =>
            {
                // The lookup by CompanyID also sees Deleted causers. Picking such a company
                // revives the existing record as Modified instead of adding a duplicate.
                DeficiencyCauser causer = Deficiency.DeficiencyCausers.FirstOrDefault(x => x.CompanyID == viewModel.SelectedCompany.ID);
                if (causer != null)
                {
                    // Resurrect causer
                    if (causer.ObjectState == ObjectState.Deleted)
                        causer.ObjectState = ObjectState.Modified;
                }
                else
                {
                    // New causer, with a temporary ID one below the smallest causer ID, like other
                    // added items
                    causer = new DeficiencyCauser { ID = Data.NextTemporaryID(data.Deficiencies.SelectMany(x => x.DeficiencyCausers).Select(x => x.ID)), DeficiencyID = Deficiency.ID, Company = viewModel.SelectedCompany, Status = data.DeficiencyStatuses.First(), ObjectState = ObjectState.New };
                    // Only a brand-new causer is added here; a revived one is already in the
                    // collection. A new causer starts with the first status in
                    // data.DeficiencyStatuses.
                    Deficiency.DeficiencyCausers.Add(causer);
                }

                DeficiencyCauserViewModel newCauserVM = new DeficiencyCauserViewModel(causer);
                DeficiencyCauserVMs.Add(newCauserVM);
                // Selecting the new item also enables the remove command through the setter.
                SelectedDeficiencyCauserVM = newCauserVM;
            };

            // The CompanySelected handler is attached before the modal page is shown, so a
            // selection made there runs the add logic above.
            Navigation.PushModal(page);
        }

        #endregion

        #region Remove Causer Command Methods

        public Command RemoveCauserCommand { get; }

        /// <summary>
        /// A New causer is removed from the deficiency outright. Any other causer stays and is
        /// marked Deleted, which is what the constructor's and AddCauserCommandExecute's filters
        /// rely on to hide it or revive it later.
        /// </summary>
        void RemoveCauserCommandExecute()
        {
            // Remove causer
            if (SelectedDeficiencyCauserVM.Causer.ObjectState == ObjectState.New)
                Deficiency.DeficiencyCausers.Remove(SelectedDeficiencyCauserVM.Causer);
            else
                SelectedDeficiencyCauserVM.Causer.ObjectState = ObjectState.Deleted;

            DeficiencyCauserVMs.Remove(SelectedDeficiencyCauserVM);
        }

        bool RemoveCauserCommandCanExecute => SelectedDeficiencyCauserVM != null;

        #endregion

        #region Event Handlers

        /// <summary>
        /// A Deadline change refreshes the clear-deadline command. Any change marks the sender
        /// Modified, except that a New item stays New and a Deleted one stays Deleted.
        /// </summary>
        private void Deficiency_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Clear deadline
            if (e.PropertyName == nameof(Deficiency.Deadline))
                ClearDeadlineCommand.ChangeCanExecute();

            // Register deficiency change
            if (sender is IEditableDatabaseItem item && item.ObjectState != ObjectState.New && item.ObjectState != ObjectState.Deleted)
                item.ObjectState = ObjectState.Modified;
        }

        #endregion
    }
}
