/*
 * Shows a QC list's non-deleted items as a grid. Each row is a distinct pair of WBS item and
 * location, and each column is a distinct check name. Users can add, rename and remove rows and
 * columns and open a cell's item for editing. The constructor builds items, Locations and Checks,
 * and GetItem finds the item at a row and column index. Each row or column command opens a modal
 * page and does its work in that page's OKSelected handler. The handler creates or deletes one
 * item per cell through data and keeps items, Locations and Checks in step. The view learns of
 * changes through the Added and Deleted events or a Locations or Checks property change.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using CMSMobile.Helpers.Tools;
using Xamarin.Forms;
using Tuple = System.Tuple;

namespace CMSMobile
{
	public class QCPivotTableViewModel : ProjectViewModelBase
	{
        private readonly Data data;

        /// <summary>
        /// The working set the grid is drawn from; every cell lookup and every row or column change
        /// goes through this collection.
        /// </summary>
        private readonly ObservableCollection<QCItem> items;

        private QCItem selectedItem;

        /// <summary>
        /// Row keys in display order; Item1 is never null, because only items with a WBS item and
        /// picks with a chosen WBS item reach the list.
        /// </summary>
        private List<Tuple<WBSItem, string>> locations;

        private Tuple<WBSItem, string> selectedLocation;

        /// <summary>
        /// Column names in display order; stays null until the first read of Checks.
        /// </summary>
        private List<string> checks;

        private string selectedCheck;

        /// <summary>
        /// The add commands raise RowAdded or ColumnAdded first and then ItemAdded once per new
        /// cell item, so the new row or column exists before its cells arrive.
        /// </summary>
        public event EventHandler<ItemEventArgs<Tuple<WBSItem, string>>> RowAdded;

        public event EventHandler<ItemEventArgs<string>> ColumnAdded;

        public event EventHandler<ItemEventArgs<QCItem>> ItemAdded;

        public event EventHandler<ItemEventArgs<Tuple<WBSItem, string>>> RowDeleted;

        public event EventHandler<ItemEventArgs<string>> ColumnDeleted;

        public event EventHandler<ItemEventArgs<QCItem>> ItemDeleted;

        public QCPivotTableViewModel(QCList qcList)
		{
			data = Globals.Instance.Data;
            QCList = qcList;

            // CheckedOn changes refresh the clear button; a New or Deleted list keeps its state
            // and any other becomes Modified.
            QCList.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(QCList.CheckedOn))
                {
                    ClearDateCommand.ChangeCanExecute();
                }

                if (sender is IEditableDatabaseItem item && item.ObjectState != ObjectState.New && item.ObjectState != ObjectState.Deleted)
                {
                    item.ObjectState = ObjectState.Modified;
                }
            };

            // As on the list screen, items already marked Deleted are left out, so removed rows
            // and checks stay away.
            items = new ObservableCollection<QCItem>(qcList.QCItems.Where(x => x.ObjectState != ObjectState.Deleted));
            // An edit in a cell, row or column marks an existing item Modified, by the same rule.
            foreach (var item in items)
            {
                item.PropertyChanged += (sender, e) =>
                {
                    if (sender is IEditableDatabaseItem editableItem && editableItem.ObjectState != ObjectState.New && editableItem.ObjectState != ObjectState.Deleted)
                    {
                        editableItem.ObjectState = ObjectState.Modified;
                    }
                };
            }
            // The list starts empty here, so this loop fills it and rows come in FullName order
            // rather than the item order the lazy getter would give.
            locations = new List<Tuple<WBSItem, string>>();
            foreach (var item in from x in items where x.WBSItem != null orderby x.WBSItem.FullName select x)
            {
                // The same WBS item and location twice make one row; a null location counts as a
                // location of its own.
                if (!Locations.Any(x => x.Item1 == item.WBSItem && x.Item2 == item.Location))
                {
                    Locations.Add(new Tuple<WBSItem, string>(item.WBSItem, item.Location));
                }
            }

            // Blank or whitespace checks make no column. Unlike locations, checks is still null
            // here, so the first Checks call fills the list and this loop adds nothing.
            foreach (var item in from x in items where !string.IsNullOrWhiteSpace(x.Check) select x)
            {
                if (!Checks.Contains(item.Check))
                {
                    Checks.Add(item.Check);
                }
            }

            OKCommand = new Command(param => OKCommandExecute());
            ClearDateCommand = new Command(param => ClearDateCommandExecute(), param => ClearDateCommandCanExecute);

            EditItemCommand = new Xamarin.Forms.Command(param => EditItemCommandExecute(), param => EditItemCommandCanExecute);

            AddRowCommand = new Command(param => AddRowCommandExecute());
            RemoveRowCommand = new Command(param => RemoveRowCommandExecute(), param => RemoveRowCommandCanExecute());
            EditRowCommand = new Command(param => EditRowCommandExecute(), param => EditRowCommandCanExecute);

            AddColumnCommand = new Command(param => AddColumnCommandExecute());
            RemoveColumnCommand = new Command(param => RemoveColumnCommandExecute(), param => RemoveColumnCommandCanExecute());
            EditColumnCommand = new Command(param => EditColumnCommandExecute(), param => EditColumnCommandCanExecute);
		}

		public QCList QCList { get; }

        /// <summary>
        /// The cell the view has selected; only the edit-item command depends on it.
        /// </summary>
        public QCItem SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                if (selectedItem != value)
                {
                    selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                    EditItemCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// i indexes Locations and j indexes Checks, so an index out of range throws from the list
        /// indexer. The result is the first item with that pair and check, or null for an empty
        /// cell. For example, if location A has only check X and location B has only check Y, the
        /// 2×2 grid has (A, Y) and (B, X) empty.
        /// </summary>
        public QCItem GetItem(int i, int j)
        {
            var location = Locations[i];
            var check = Checks[j];
            return items.FirstOrDefault(x => x.Check == check && x.WBSItem == location.Item1 && x.Location == location.Item2);
        }

        #region Locations

        public List<Tuple<WBSItem, string>> Locations
        {
            get
            {
                if (locations == null)
                {
                    locations = new List<Tuple<WBSItem, string>>();
                    foreach (var item in from x in items where x.WBSItem != null select x)
                    {
                        if (!locations.Any(x => x.Item1 == item.WBSItem && x.Item2 == item.Location))
                        {
                            locations.Add(new Tuple<WBSItem, string>(item.WBSItem, item.Location));
                        }
                    }
                }

                return locations;
            }
        }

        public Tuple<WBSItem, string> SelectedLocation
        {
            get
            {
                return selectedLocation;
            }
            set
            {
                // System.Tuple does not overload !=, so a new tuple with equal values still counts
                // as a change here.
                if (selectedLocation != value)
                {
                    selectedLocation = value;
                    OnPropertyChanged(nameof(SelectedLocation));
                    EditRowCommand.ChangeCanExecute();
                    RemoveRowCommand.ChangeCanExecute();
                }
            }
        }

        #endregion

        #region Checks

        /// <summary>
        /// Keeps the order in which checks first appear. The comparison is ordinal and
        /// case-sensitive, so "Leak" and "leak" make two columns.
        /// </summary>
        public List<string> Checks
        {
            get
            {
                if (checks == null)
                {
                    checks = new List<string>();
                    foreach (var item in from x in items where !string.IsNullOrWhiteSpace(x.Check) select x)
                    {
                        if (!checks.Contains(item.Check))
                        {
                            checks.Add(item.Check);
                        }
                    }
                }

                return checks;
            }
        }

        public string SelectedCheck
        {
            get
            {
                return selectedCheck;
            }
            set
            {
                // Null disables both rename and remove for columns.
                if (selectedCheck != value)
                {
                    selectedCheck = value;
                    OnPropertyChanged(nameof(SelectedCheck));
                    EditColumnCommand.ChangeCanExecute();
                    RemoveColumnCommand.ChangeCanExecute();
                }
            }
        }

        #endregion

        #region OKCommand

        public Command OKCommand { get; }

		private void OKCommandExecute()
		{
			Navigation.Pop();
		}

		#endregion

		#region ClearDateCommand

		public Command ClearDateCommand { get; }

		private void ClearDateCommandExecute()
		{
			QCList.CheckedOn = null;
			// This refresh also runs when QCList raises no CheckedOn change for the null
			// assignment.
			ClearDateCommand.ChangeCanExecute();
		}

		private bool ClearDateCommandCanExecute => QCList.CheckedOn.HasValue;

		#endregion

		#region EditItemCommand

        public Command EditItemCommand { get; }

		private void EditItemCommandExecute()
		{
			var page = ViewFactory.CreatePage(new QCItemViewModel(selectedItem));
			Navigation.Push(page);
		}

        private bool EditItemCommandCanExecute => selectedItem != null;

		#endregion

		#region AddRowCommand

        public Command AddRowCommand { get; }

		private void AddRowCommandExecute()
		{
			// The picker starts with no WBS item and an empty location, so its OK stays disabled
			// until a WBS item is chosen.
			var vm = new SelectLocationViewModel(null, string.Empty);
            vm.OKSelected += (sender, e) =>
			{
                // Duplicates are found by WBS ID here, unlike the constructor. The return only
                // skips the add; SelectLocationViewModel still closes its page after this handler.
                if (Locations.Any(x => x.Item1.ID == vm.SelectedWBSItem.ID && x.Item2 == vm.Location))
                {
                    vm.DisplayMessage(Localize.GetString("ItemAlreadyAdded"));
                    return;
                }

                var newItems = new List<QCItem>();
                // Makes one new item per existing column. For example, with 3 checks the row gets
                // 3 items; with no columns yet, the row is added with no items.
                for (var c = 0; c < Checks.Count; c++)
                {
                    var qcItem = data.AddQCItem(QCList.ID);
                    qcItem.Check = Checks[c];
                    // The item gets the WBS item that data finds by ID, while the Locations entry
                    // below stores the picker's own object.
                    qcItem.WBSItem = data.FindWBSItem(vm.SelectedWBSItem.ID);
                    qcItem.Location = vm.Location;
                    items.Add(qcItem);
                    newItems.Add(qcItem);
                }

                // Locations is updated before RowAdded, so a handler that reads Locations already
                // sees the new row.
                Locations.Add(new Tuple<WBSItem, string>(vm.SelectedWBSItem, vm.Location));

                RowAdded?.Invoke(this, new ItemEventArgs<Tuple<WBSItem, string>>(new Tuple<WBSItem, string>(vm.SelectedWBSItem, vm.Location)));

                foreach (var newItem in newItems)
                {
                    ItemAdded?.Invoke(this, new ItemEventArgs<QCItem>(newItem));
                }
            };

			var page = ViewFactory.CreatePage(vm);
			Navigation.PushModal(page);
		}

        public Command RemoveRowCommand { get; }

        private void RemoveRowCommandExecute()
        {
            this.DisplayQuestion(Localize.GetString("RemoveRowQuestion"), r =>
            {
                if (r)
                {
                    // Iterates a copy so that items can be removed inside the loop.
                    foreach (var item in items.ToList())
                    {
                        // Matches by WBS ID and location, so an item whose WBS object differs from
                        // the row's but has the same ID is still removed.
                        if (item.WBSItem != null && item.WBSItem.ID == SelectedLocation.Item1.ID && item.Location == SelectedLocation.Item2)
                        {
                            data.DeleteQCItem(item.ID);
                            items.Remove(item);
                            ItemDeleted?.Invoke(this, new ItemEventArgs<QCItem>(item));
                        }
                    }

                    // The pair leaves Locations too, so new columns make no item for it and the row
                    // can be added again.
                    Locations.Remove(SelectedLocation);
                    // SelectedLocation is not cleared and still holds the removed pair, which is
                    // what the handlers receive.
                    RowDeleted?.Invoke(this, new ItemEventArgs<Tuple<WBSItem, string>>(SelectedLocation));
                }
            });
        }

        private bool RemoveRowCommandCanExecute()
        {
            return SelectedLocation != null;
        }

        public Command EditRowCommand { get; }

        private void EditRowCommandExecute()
        {
            // The picker opens on the row's current WBS item and location.
            var vm = new SelectLocationViewModel(SelectedLocation.Item1, SelectedLocation.Item2);
            vm.OKSelected += (sender, e) =>
            {
                // The row being edited is no duplicate of itself.
                if (Locations.Any(x => x != SelectedLocation && x.Item1.ID == vm.SelectedWBSItem.ID && x.Item2 == vm.Location))
                {
                    vm.DisplayMessage(Localize.GetString("ItemAlreadyAdded"));
                    return;
                }

                // Items are matched by WBS ID and location; the Locations entry and the selection
                // take the new pair, and the view lays the grid out again.
                var rowItems = items.Where(x => x.WBSItem != null && x.WBSItem.ID == SelectedLocation.Item1.ID && x.Location == SelectedLocation.Item2);
                foreach (var item in rowItems)
                {
                    // Each item gets the object that data returns for the ID, and the Locations
                    // entry takes the picker's object, as in the add command.
                    item.WBSItem = data.FindWBSItem(vm.SelectedWBSItem.ID);
                    item.Location = vm.Location;
                }
                // Tuple.Equals compares by value, so IndexOf finds the selected entry. Because a
                // tuple cannot be changed, it is replaced at the same index and the row keeps its
                // position.
                var index = Locations.IndexOf(SelectedLocation);
                Locations[index] = new Tuple<WBSItem, string>(vm.SelectedWBSItem, vm.Location);
                OnPropertyChanged(nameof(Locations));
                // Reselecting with the new tuple makes later edits and removals match the new
                // pair.
                SelectedLocation = Locations[index];
            };
			var page = ViewFactory.CreatePage(vm);
			Navigation.PushModal(page);
        }

        private bool EditRowCommandCanExecute => SelectedLocation != null;

        #endregion

        #region AddColumnCommand

        public Command AddColumnCommand {get; }

		private void AddColumnCommandExecute()
		{
			// The text prompt starts empty; its title and label come from localized strings.
			var vm = new GetTextViewModel(Localize.GetString("GetCheck"), Localize.GetString("Check"), string.Empty);
            vm.OKSelected += (sender, e) =>
			{
                // Compares the exact text with ordinal, case-sensitive equality against the
                // existing columns.
                if (Checks.Contains(vm.Text))
                {
                    vm.DisplayMessage(Localize.GetString("ItemAlreadyAdded"));
                    return;
                }

                var newItems = new List<QCItem>();
                // Makes one new item per row. For example, 4 rows give 4 items; here
                // Locations[i].Item1 is used directly, with no lookup through data.
                for (var i = 0; i < Locations.Count; i++)
                {
                    var qcItem = data.AddQCItem(QCList.ID);
                    qcItem.WBSItem = Locations[i].Item1;
                    qcItem.Location = Locations[i].Item2;
                    qcItem.Check = vm.Text;
                    items.Add(qcItem);
                    newItems.Add(qcItem);
                }

                // Checks is updated before ColumnAdded, so a handler that reads Checks already
                // sees the new column.
                Checks.Add(vm.Text);

                ColumnAdded?.Invoke(this, new ItemEventArgs<string>(vm.Text));

                foreach (var newItem in newItems)
                {
                    ItemAdded?.Invoke(this, new ItemEventArgs<QCItem>(newItem));
                }
            };

			var page = ViewFactory.CreatePage(vm);
			Navigation.PushModal(page);
		}

        public Command RemoveColumnCommand { get; }

        private void RemoveColumnCommandExecute()
        {
            this.DisplayQuestion(Localize.GetString("RemoveColumnQuestion"), r =>
            {
                if (r)
                {
                    // Iterates a copy so that items can be removed inside the loop.
                    foreach (var item in items.ToList())
                    {
                        // Every item whose Check equals the selected column is deleted.
                        if (item.Check == SelectedCheck)
                        {
                            data.DeleteQCItem(item.ID);
                            items.Remove(item);
                            ItemDeleted?.Invoke(this, new ItemEventArgs<QCItem>(item));
                        }
                    }

                    Checks.Remove(SelectedCheck);
                    // SelectedCheck is not cleared, so the event carries the removed name.
                    ColumnDeleted?.Invoke(this, new ItemEventArgs<string>(SelectedCheck));
                }
            });
        }

        private bool RemoveColumnCommandCanExecute()
        {
            return SelectedCheck != null;
        }

        public Command EditColumnCommand { get; }

        private void EditColumnCommandExecute()
        {
            // The prompt opens with the column's current name.
            var vm = new GetTextViewModel(Localize.GetString("GetCheck"), Localize.GetString("Check"), SelectedCheck);
            vm.OKSelected += (sender, e) =>
            {
                // The column being edited is no duplicate of itself.
                if (vm.Text != SelectedCheck && Checks.Contains(vm.Text))
                {
                    vm.DisplayMessage(Localize.GetString("ItemAlreadyAdded"));
                    return;
                }

                // The items, Checks and SelectedCheck take the new name, and the view lays the
                // grid out again.
                var columnItems = items.Where(x => x.Check == SelectedCheck);
                // The Where runs lazily while the loop changes Check. Only the items' properties
                // change, not the collection, so the enumeration stays valid.
                foreach (var item in columnItems)
                {
					item.Check = vm.Text;
                }
                // The new name takes the old name's index. For example, renaming B to C in
                // ["A","B"] gives ["A","C"] and keeps the column order.
                Checks[Checks.IndexOf(SelectedCheck)] = vm.Text;
                OnPropertyChanged(nameof(Checks));
                // If the text is unchanged, this setter does nothing because the value is equal.
                SelectedCheck = vm.Text;
            };
			var page = ViewFactory.CreatePage(vm);
			Navigation.PushModal(page);
        }

        private bool EditColumnCommandCanExecute => SelectedCheck != null;

        #endregion
    }
}
