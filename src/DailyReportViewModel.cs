using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CMSMobile.Helpers.Controls;
using CMSMobile.Helpers.Tools;
using Xamarin.Forms;

namespace CMSMobile
{
    /// <summary>
    /// This class is the VM for the DailyReport view and also handles the navigation to the next view.
    /// <para />It also provides the data items to present the view.
    /// </summary>
    public class DailyReportViewModel : ProjectViewModelBase
    {
        #region -	Private member variables -
        //-----------------------------------------------------------------------------*

        /// <summary>The database that this VM will work on.</summary>
        private readonly Data data;

        /// <summary>Stores which worker is currently selected from the list.</summary>
        private Worker selectedWorker;

        /// <summary>Stores which work item is currently selected from the list.</summary>
        private WorkItem selectedWorkItem;

        /// <summary>Stores which machine operation is currently selected from the list.</summary>
        private MachineOperation selectedMachineOperation;

        /// <summary>Stores which material delivery is currently selected from the list.</summary>
        private MaterialDelivery selectedMaterialDelivery;

        /// <summary>
        /// Most recently added photo; it is handed back to data.AddPhotoFromFile with each new
        /// file, so successive photos within this view build on the one added before.
        /// </summary>
        private Photo _lastPhoto;

        #endregion

        #region -	Constructor -
        /// <summary>
        /// The constructor initializes references to the underlying
        /// <see cref="DailyReport" /> object and also to various other
        /// aspects of the view such as the database connection object
        /// as well as initializing the commands.
        /// </summary>
        /// <param name="dailyReport">
        /// The DailyReport object that this VM will link to.
        /// </param>
        public DailyReportViewModel(DailyReport dailyReport)
        {
            // The database comes from the shared Globals instance, so every view model works
            // against the same Data object.
            data = Globals.Instance.Data;
            DailyReport = dailyReport;

            // Set the binding source for the workers list
            Workers = new ObservableCollection<Worker>(
                DailyReport.Workers.Where(_ => _.ObjectState != ObjectState.Deleted));

            // Entries marked Deleted stay in the report's collections but are hidden here, so the
            // lists show only live rows; the same filter applies to all four lists.
            WorkItems = new ObservableCollection<WorkItem>(
                DailyReport.WorkItems.Where(_ => _.ObjectState != ObjectState.Deleted));

            MaterialDeliveries = new ObservableCollection<MaterialDelivery>(
                DailyReport.MaterialDeliveries.Where(_ => _.ObjectState != ObjectState.Deleted));

            MachineOperations = new ObservableCollection<MachineOperation>(
                DailyReport.MachineOperations.Where(_ => _.ObjectState != ObjectState.Deleted));

            // The handler stays attached to the report for as long as the report lives, so the
            // view model cannot be collected while the report is still referenced.
            DailyReport.PropertyChanged += (sender, e) =>
            {
                // The clear time command can only execute if anything is filled
                switch (e.PropertyName)
                {
                    // Clearing the times is only offered while at least one time is set, so a
                    // change to either time must refresh the command's enabled state.
                    case nameof(DailyReport.WorkTimeStart):
                    case nameof(DailyReport.WorkTimeEnd):
                        ClearTimeCommand.ChangeCanExecute();
                        break;
                }

                // Register the modification on all changes
                if (sender is IEditableDatabaseItem item)
                    if (item.ObjectState != ObjectState.New && item.ObjectState != ObjectState.Deleted)
                        item.ObjectState = ObjectState.Modified;
            };

            // Initialize the commands
            OKCommand = new Command(param => OKCommandExecute());

            // Edit and Remove take a CanExecute predicate because they need a selection; Add never
            // does and is always enabled.
            AddWorkerCommand = new Command(param => AddWorkerCommandExecute());
            EditWorkerCommand = new Command(param => EditWorkerCommandExecute(), param => EditWorkerCommandCanExecute);
            RemoveWorkerCommand = new Command(param => RemoveWorkerCommandExecute(), param => RemoveWorkerCommandCanExecute);

            AddWorkItemCommand = new Command(param => AddWorkItemCommandExecute());
            EditWorkItemCommand = new Command(param => EditWorkItemCommandExecute(), param => EditWorkItemCommandCanExecute);
            RemoveWorkItemCommand = new Command(param => RemoveWorkItemCommandExecute(), param => RemoveWorkItemCommandCanExecute);

            AddMaterialDeliveryCommand = new Command(param => AddMaterialDeliveryCommandExecute());
            EditMaterialDeliveryCommand = new Command(param => EditMaterialDeliveryCommandExecute(), param => EditMaterialDeliveryCommandCanExecute);
            RemoveMaterialDeliveryCommand = new Command(param => RemoveMaterialDeliveryCommandExecute(), param => RemoveMaterialDeliveryCommandCanExecute);

            AddMachineOperationCommand = new Command(param => AddMachineOperationCommandExecute());
            EditMachineOperationCommand = new Command(param => EditMachineOperationCommandExecute(), param => EditMachineOperationCommandCanExecute);
            RemoveMachineOperationCommand = new Command(param => RemoveMachineOperationCommandExecute(), param => RemoveMachineOperationCommandCanExecute);

            PhotosCommand = new Command(param => PhotosCommandExecute(), param => PhotosCommandCanExecute);

            ClearTimeCommand = new Command(param => ClearTimeCommandExecute(), param => ClearTimeCommandCanExecute);

            LookupWeatherCommand = new Command(param => LookupWeatherCommandExecute());
        }
        #endregion

        #region -	Properties for binding -
        //-----------------------------------------------------------------------------*

        /// <summary>
        /// Provides the current Daily Report object if the VM is bound to a single Daily Report.
        /// Used for binding directly to the model.
        /// </summary>
        public DailyReport DailyReport { get; }

        /// <summary>
        /// Binding target for the list of crew members on the daily report.
        /// </summary>
        public ObservableCollection<Worker> Workers { get; }

        /// <summary>
        /// Binding target for the currently selected worker.
        /// </summary>
        public Worker SelectedWorker
        {
            get => selectedWorker;
            set
            {
                // The Edit and Remove buttons are refreshed only when the selection really
                // changes, which also keeps PropertyChanged from firing on a repeat assignment.
                if (selectedWorker != value)
                {
                    selectedWorker = value;
                    OnPropertyChanged();

                    EditWorkerCommand.ChangeCanExecute();
                    RemoveWorkerCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Binding target for the list of work items on the daily report.
        /// </summary>
        public ObservableCollection<WorkItem> WorkItems { get; }

        /// <summary>
        /// Binding target for the currently selected work item.
        /// </summary>
        public WorkItem SelectedWorkItem
        {
            get => selectedWorkItem;
            set
            {
                if (selectedWorkItem != value)
                {
                    selectedWorkItem = value;
                    OnPropertyChanged();

                    EditWorkItemCommand.ChangeCanExecute();
                    RemoveWorkItemCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Binding target for the list of material deliveries for this day.
        /// </summary>
        public ObservableCollection<MaterialDelivery> MaterialDeliveries { get; }

        /// <summary>
        /// Binding target for the currently selected material delivery item.
        /// </summary>
        public MaterialDelivery SelectedMaterialDelivery
        {
            get => selectedMaterialDelivery;
            set
            {
                if (selectedMaterialDelivery != value)
                {
                    selectedMaterialDelivery = value;
                    OnPropertyChanged();

                    EditMaterialDeliveryCommand.ChangeCanExecute();
                    RemoveMaterialDeliveryCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Binding target for the list of machine operations for this day.
        /// </summary>
        public ObservableCollection<MachineOperation> MachineOperations { get; }

        /// <summary>
        /// Binding target for the currently selected machine operation item.
        /// </summary>
        public MachineOperation SelectedMachineOperation
        {
            get => selectedMachineOperation;
            set
            {
                if (selectedMachineOperation != value)
                {
                    selectedMachineOperation = value;
                    OnPropertyChanged();

                    EditMachineOperationCommand.ChangeCanExecute();
                    RemoveMachineOperationCommand.ChangeCanExecute();
                }
            }
        }
        #endregion

        #region -	Commands available for XAML binding -

        /// <summary>
        /// The OK command closes the view.
        /// </summary>
        public Command OKCommand { get; }
        /// <summary>
        /// No explicit save is made here; edits go straight onto the model objects and their
        /// ObjectState flags.
        /// </summary>
        private void OKCommandExecute()
        {
            Navigation.Pop();
        }

        /// <summary>
        /// The command clears both start and end times.
        /// </summary>
        public Command ClearTimeCommand { get; }
        private void ClearTimeCommandExecute()
        {
            DailyReport.WorkTimeStart = null;
            DailyReport.WorkTimeEnd = null;

        }

        /// <summary>
        /// This returns true when either time is set, so the command stays enabled even if only one
        /// of the two times is filled.
        /// </summary>
        private bool ClearTimeCommandCanExecute
        {
            get => DailyReport.WorkTimeStart != null || DailyReport.WorkTimeEnd != null;
        }

        /// <summary>
        /// This command lets the user select an additional worker to add to the daily report.
        /// </summary>
        public Command AddWorkerCommand { get; }
        private void AddWorkerCommandExecute()
        {
            // The current selection is passed to the data layer together with the report ID, so a
            // new worker can be based on the selected one; a null selection is passed through
            // unchanged.
            var newItem = data.AddWorker(DailyReport.ID, SelectedWorker);

            // The new worker already exists in the data layer before its page opens, so it remains
            // in the list even if the user leaves the page without changing anything.
            var page = ViewFactory.CreatePage(new WorkerViewModel(newItem));
            Navigation.Push(page);

            // Because Push does not wait for the page to close, the item is added to the list and
            // selected right away.
            Workers.Add(newItem);
            SelectedWorker = newItem;
        }

        /// <summary>
        /// This command updates the information in the currently selected worker.
        /// </summary>
        public Command EditWorkerCommand { get; }
        private void EditWorkerCommandExecute()
        {
            var page = ViewFactory.CreatePage(new WorkerViewModel(selectedWorker));
            Navigation.Push(page);
        }
        private bool EditWorkerCommandCanExecute => selectedWorker != null;

        /// <summary>
        /// This command removes the currently selected worker (after request confirmation).
        /// </summary>
        public Command RemoveWorkerCommand { get; }
        private void RemoveWorkerCommandExecute()
        {
            // The delete runs only after the user answers yes; with any other answer the worker
            // and the selection stay as they are.
            this.DisplayQuestion(Localize.GetString("RemoveWorkerQuestion"), (r) =>
            {
                if (r)
                {
                    // The delete uses the selection at the time of the answer, which is why the
                    // callback reads the field and not a captured copy.
                    data.DeleteWorker(selectedWorker.ID);
                    Workers.Remove(selectedWorker);
                    // Setting the selection to null disables Edit and Remove again through the
                    // SelectedWorker setter.
                    SelectedWorker = null;
                }
            });
        }
        private bool RemoveWorkerCommandCanExecute => selectedWorker != null;

        /// <summary>
        /// This command lets the user select an additional work item to add to the daily report.
        /// </summary>
        public Command AddWorkItemCommand { get; }
        private void AddWorkItemCommandExecute()
        {
            // Works the same way as adding a worker: the selected work item is passed along as the
            // possible template, and the new item is stored before its page opens.
            var newItem = data.AddWorkItem(DailyReport.ID, SelectedWorkItem);

            var page = ViewFactory.CreatePage(new WorkItemViewModel(newItem));
            Navigation.Push(page);

            WorkItems.Add(newItem);
            SelectedWorkItem = newItem;
        }

        /// <summary>
        /// This command updates the information in the currently selected work item.
        /// </summary>
        public Command EditWorkItemCommand { get; }
        private void EditWorkItemCommandExecute()
        {
            var page = ViewFactory.CreatePage(new WorkItemViewModel(selectedWorkItem));
            Navigation.Push(page);
        }
        private bool EditWorkItemCommandCanExecute => SelectedWorkItem != null;

        /// <summary>
        /// This command removes the currently selected work item (after request confirmation).
        /// </summary>
        public Command RemoveWorkItemCommand { get; }
        private void RemoveWorkItemCommandExecute()
        {
            // The work item is deleted only when the user confirms, first from the database and
            // then from the bound list.
            this.DisplayQuestion(Localize.GetString("RemoveWorkItemQuestion"), (r) =>
            {
                if (r)
                {
                    data.DeleteWorkItem(selectedWorkItem.ID);
                    WorkItems.Remove(selectedWorkItem);
                    SelectedWorkItem = null;
                }
            });
        }
        private bool RemoveWorkItemCommandCanExecute => selectedWorkItem != null;

        #region Add/Edit/Remove Material Deliveries

        /// <summary>
        /// This command lets the user select an additional material delivery to add to the daily report.
        /// </summary>
        public Command AddMaterialDeliveryCommand { get; }
        private void AddMaterialDeliveryCommandExecute()
        {
            // The selected delivery, which may be null, is handed to the data layer along with the
            // report ID.
            var newItem = data.AddMaterialDelivery(DailyReport.ID, SelectedMaterialDelivery);

            var page = ViewFactory.CreatePage(new MaterialDeliveryViewModel(newItem));
            Navigation.Push(page);

            MaterialDeliveries.Add(newItem);
            SelectedMaterialDelivery = newItem;
        }

        /// <summary>
        /// This command updates the information in the currently selected material delivery.
        /// </summary>
        public Command EditMaterialDeliveryCommand { get; }
        private void EditMaterialDeliveryCommandExecute()
        {
            var page = ViewFactory.CreatePage(new MaterialDeliveryViewModel(selectedMaterialDelivery));
            Navigation.Push(page);
        }
        private bool EditMaterialDeliveryCommandCanExecute => SelectedMaterialDelivery != null;

        /// <summary>
        /// This command removes the currently selected material delivery (after request confirmation).
        /// </summary>
        public Command RemoveMaterialDeliveryCommand { get; }
        private void RemoveMaterialDeliveryCommandExecute()
        {
            // Confirmation is required before the delivery is deleted; clearing the selection
            // afterwards disables Edit and Remove.
            this.DisplayQuestion(Localize.GetString("RemoveMaterialDeliveryQuestion"), (r) =>
            {
                if (r)
                {
                    data.DeleteMaterialDelivery(selectedMaterialDelivery.ID);
                    MaterialDeliveries.Remove(selectedMaterialDelivery);
                    SelectedMaterialDelivery = null;
                }
            });
        }
        private bool RemoveMaterialDeliveryCommandCanExecute => selectedMaterialDelivery != null;
        #endregion

        #region Add/Edit/Remove Machine Operations

        /// <summary>
        /// This command lets the user select an additional machine operation to add to the daily report.
        /// </summary>
        public Command AddMachineOperationCommand { get; }
        private void AddMachineOperationCommandExecute()
        {
            // The selected operation, which may be null, is handed to the data layer along with
            // the report ID.
            var newItem = data.AddMachineOperation(DailyReport.ID, SelectedMachineOperation);

            var page = ViewFactory.CreatePage(new MachineOperationViewModel(newItem));
            Navigation.Push(page);

            MachineOperations.Add(newItem);
            SelectedMachineOperation = newItem;
        }

        /// <summary>
        /// This command updates the information in the currently selected machine operation.
        /// </summary>
        public Command EditMachineOperationCommand { get; }
        private void EditMachineOperationCommandExecute()
        {
            var page = ViewFactory.CreatePage(new MachineOperationViewModel(selectedMachineOperation));
            Navigation.Push(page);
        }
        private bool EditMachineOperationCommandCanExecute => SelectedMachineOperation != null;

        /// <summary>
        /// This command removes the currently selected machine operation (after request confirmation).
        /// </summary>
        public Command RemoveMachineOperationCommand { get; }
        private void RemoveMachineOperationCommandExecute()
        {
            // Confirmation is required before the operation is deleted from the database and the
            // list.
            this.DisplayQuestion(Localize.GetString("RemoveMachineOperationQuestion"), (r) =>
            {
                if (r)
                {
                    data.DeleteMachineOperation(selectedMachineOperation.ID);
                    MachineOperations.Remove(selectedMachineOperation);
                    SelectedMachineOperation = null;
                }
            });
        }
        private bool RemoveMachineOperationCommandCanExecute => selectedMachineOperation != null;
        #endregion
        #region Lookup weather conditions

        public ICommand LookupWeatherCommand { get; }

        private void LookupWeatherCommandExecute()
        {
            // The lookup is tied to the report's day, so the weather fetched belongs to that date
            // and not to today.
            var vm = new WeatherLookupViewModel(DailyReport.Day);
            // The report fields are overwritten only when the user confirms with OK; Cancel leaves
            // them untouched.
            vm.OKSelected += (object sender, EventArgs args) =>
            {
                // If the lookup returned no data, the view model's values are still null, and
                // these assignments clear whatever the report held before.
                DailyReport.Weather = vm.LookupConditions;
                DailyReport.TemperatureMin = RoundToNullableInt(vm.TemperatureMin);
                DailyReport.TemperatureMax = RoundToNullableInt(vm.TemperatureMax);
                DailyReport.Precipitation = RoundToNullableInt(vm.Precipitation);
                DailyReport.WindSpeed = RoundToNullableInt(vm.WindSpeed);
            };

            var page = ViewFactory.CreatePage(vm);
            // The page is shown modally so it has to be closed through OK or Cancel, and both of
            // those pop the modal.
            Navigation.PushModal(page);
        }

        /// <summary>
        /// Rounds a nullable double to the nearest int for storage and keeps null as null.
        /// Math.Round rounds halves to the nearest even number, so 2.5 becomes 2, 3.5 becomes 4 and
        /// -0.4 becomes 0.
        /// </summary>
        private static int? RoundToNullableInt(double? source)
        {
            return source.HasValue ? Convert.ToInt32(Math.Round(source.Value)) : (int?)null;
        }

        #endregion
        #region Photos
        public Command PhotosCommand { get; }

        private void PhotosCommandExecute()
        {
            // The callback runs once for each photo file. The new photo's ID is returned to the
            // photo tool, which links it to the report.
            Globals.Instance.Tools.ShowItemPhotos(DailyReport, (fileName) =>
            {
                _lastPhoto = data.AddPhotoFromFile(fileName, _lastPhoto);
                return _lastPhoto.ID;
            });
        }

        private bool PhotosCommandCanExecute => true;
        #endregion
        #endregion
    }
}
