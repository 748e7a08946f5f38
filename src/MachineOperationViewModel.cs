using System.Collections.Generic;
using System.Linq;
using CMSMobile.Helpers.Controls;
using Xamarin.Forms;

namespace CMSMobile
{
    /// <summary>
    /// This class is the VM for the machine operation view.
    /// <para />It also provides the data items to present the view.
    /// </summary>
    public class MachineOperationViewModel : ViewModelBase
    {
        #region -	Private member variables -
        //-----------------------------------------------------------------------------*

        /// <summary>The database that this VM will work on.</summary>
        private readonly Data data;

        /// <summary>
        /// Holds the picker entry that wraps the operation's company, or null when the company is
        /// not in the list.
        /// </summary>
        private PickerItemBase _selectedCompany;

        private PickerItemBase _selectedMachine;
        #endregion

        #region -	Constructor -
        /// <summary>
        /// The constructor initializes references to the underlying
        /// <see cref="MachineOperation" /> object and also to various other
        /// aspects of the machine operation such as the database connection object
        /// as well as initializing the commands.
        /// </summary>
        /// <param name="machineOperation">
        /// The MachineOperation object that this VM will link to.
        /// </param>
        public MachineOperationViewModel(MachineOperation machineOperation)
        {
            data = Globals.Instance.Data;
            MachineOperation = machineOperation;

            #region Prepare binding items

            // Populate the list of Company entities
            Companies = new List<PickerItemBase>();
            // Companies are listed by name. The current selection is matched with ==, which is
            // reference equality unless Company overloads it, so the entity has to be the same
            // instance that Data holds.
            foreach (var company in data.Companies.OrderBy(x => x.Name))
            {
                Companies.Add(new PickerItem<Company>(company));
                if (MachineOperation.Company == company)
                    _selectedCompany = Companies.Last();
            }

            // Populate the list of Machine entities
            Machines = new List<PickerItemBase>();
            // Deleted machines are left out, so an operation whose machine was deleted ends up
            // with no selection and falls back to the first machine. Companies are not filtered
            // this way.
            foreach (var machine in data.Machines.Where(_ => _.ObjectState != ObjectState.Deleted).OrderBy(x => x.Name))
            {
                Machines.Add(new PickerItem<Machine>(machine));
                if (MachineOperation.Machine == machine)
                    _selectedMachine = Machines.Last();
            }

            // Register the modification on all changes
            MachineOperation.PropertyChanged += (sender, e) =>
            {
                // A change to any property marks a saved operation as Modified; New and Deleted
                // are kept so that inserts and deletes are not turned into updates.
                if (sender is IEditableDatabaseItem item)
                    if (item.ObjectState != ObjectState.New && item.ObjectState != ObjectState.Deleted)
                        item.ObjectState = ObjectState.Modified;
            };


            // When there is no match, or the operation is new, the first company alphabetically is
            // written to the model through the setter. An empty list leaves the company as it is.
            if (SelectedCompany == null && Companies.Any())
                SelectedCompany = Companies.First();

            // Defaulting to the first machine also writes that machine into the operation, which
            // marks a saved operation as Modified.
            if (SelectedMachine == null && Machines.Any())
                SelectedMachine = Machines.First();
            #endregion

            // Initialize the commands
            OKCommand = new Command(param => OKCommandExecute());
        }
        #endregion

        #region -	Properties for binding -
        //-----------------------------------------------------------------------------*

        /// <summary>
        /// Provides the current MachineOperation object if the VM is bound to a single machine operation.
        /// Used for binding directly to the model.
        /// </summary>
        public MachineOperation MachineOperation { get; }

        /// <summary>
        /// Binding target for the list of companies.
        /// </summary>
        public List<PickerItemBase> Companies { get; }

        /// <summary>
        /// Holds the currently selected company.
        /// </summary>
        public PickerItemBase SelectedCompany
        {
            get => _selectedCompany;
            set
            {
                if (_selectedCompany != value)
                {
                    _selectedCompany = value;
                    // The picker entry is unwrapped into the model; null, or an entry of another
                    // type, sets the company to null. No PropertyChanged is raised for the
                    // selection itself.
                    MachineOperation.Company = (_selectedCompany as PickerItem<Company>)?.Item;
                }
            }
        }

        /// <summary>
        /// Binding target for the list of machines.
        /// </summary>
        public List<PickerItemBase> Machines { get; }

        /// <summary>
        /// Holds the currently selected machine.
        /// </summary>
        public PickerItemBase SelectedMachine
        {
            get => _selectedMachine;
            set
            {
                if (_selectedMachine != value)
                {
                    _selectedMachine = value;
                    // Same as for the company: the picker entry is unwrapped and null or another
                    // type clears the machine.
                    MachineOperation.Machine = (_selectedMachine as PickerItem<Machine>)?.Item;
                }
            }
        }
        #endregion

        #region -	Commands available for XAML binding -

        /// <summary>
        /// The OK command closes the view.
        /// </summary>
        public Command OKCommand { get; }
        private void OKCommandExecute()
        {
            Navigation.Pop();
        }
        #endregion
    }
}
