using System.Collections.Generic;
using System.Linq;
using CMSMobile.Helpers.Controls;
using Xamarin.Forms;

namespace CMSMobile
{
    /// <summary>
    /// This class is the VM for the MaterialDeliveryView view.
    /// <para />It also provides the data items to present the view.
    /// </summary>
    public class MaterialDeliveryViewModel : ViewModelBase
    {
        #region -	Private member variables -
        //-----------------------------------------------------------------------------*

        /// <summary>The database that this VM will work on.</summary>
        private readonly Data data;

        /// <summary>
        /// Holds the picker entry for the delivery's company, or null when there is no match.
        /// </summary>
        private PickerItemBase _selectedCompany;
        #endregion

        #region -	Constructor -
        /// <summary>
        /// The constructor initializes references to the underlying
        /// <see cref="MaterialDelivery" /> object and also to various other
        /// aspects of the material delivery such as the database connection object
        /// as well as initializing the commands.
        /// </summary>
        /// <param name="materialDelivery">
        /// The MaterialDelivery object that this VM will link to.
        /// </param>
        public MaterialDeliveryViewModel(MaterialDelivery materialDelivery)
        {
            data = Globals.Instance.Data;
            MaterialDelivery = materialDelivery;

            // Populate the list of Company entities
            Companies = new List<PickerItemBase>();
            // Companies are listed by name, and the delivery's current company is matched by ==,
            // which is reference equality unless Company overloads it.
            foreach (var company in data.Companies.OrderBy(x => x.Name))
            {
                var item = new PickerItem<Company>(company);
                Companies.Add(item);
                if (MaterialDelivery.Company == company)
                    _selectedCompany = item;
            }


            // Register the modification on all changes
            MaterialDelivery.PropertyChanged += (sender, e) =>
            {
                // A change to any property marks a saved delivery as Modified; New and Deleted
                // stay as they are.
                if (sender is IEditableDatabaseItem item)
                    if (item.ObjectState != ObjectState.New && item.ObjectState != ObjectState.Deleted)
                        item.ObjectState = ObjectState.Modified;
            };

            // With no match, the first company alphabetically is assigned through the setter,
            // which changes the model; an empty list leaves the company as it is.
            if (_selectedCompany == null && Companies.Any())
                SelectedCompany = Companies.First();

            // Initialize the commands
            OKCommand = new Command(param => OKCommandExecute());
        }
        #endregion

        #region -	Properties for binding -
        //-----------------------------------------------------------------------------*

        /// <summary>
        /// Provides the current MaterialDelivery object if the VM is bound to a single material delivery.
        /// Used for binding directly to the model.
        /// </summary>
        public MaterialDelivery MaterialDelivery { get; }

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
                    // type, sets the company to null.
                    MaterialDelivery.Company = (_selectedCompany as PickerItem<Company>)?.Item;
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
