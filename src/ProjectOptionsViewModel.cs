/*
 * Lets the user maintain the project's WBS tree and its machines: two lists read lazily from the
 * shared Data, each with a selection and add, edit and remove commands. The selection setters
 * refresh the commands' CanExecute, so edit and remove are enabled only while an item is selected.
 * Adding creates the item in Data first and then opens an editor page for it. It then drops the
 * cached list, raises its change so the binding reads the list again, and selects the new item.
 * Removing asks a question and changes data only on a yes answer.
 */
using CMSMobile.Helpers.Tools;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CMSMobile
{
	public class ProjectOptionsViewModel : ProjectViewModelBase
	{
		#region Private

		/// <summary>
		/// Shared data store, taken from Globals once in the constructor; every list read and every
		/// change goes through it.
		/// </summary>
		private readonly Data data;

		private List<WBSItem> wbsItems;
		private WBSItem selectedWBSItem;

		private List<Machine> machines;
		private Machine selectedMachine;

		#endregion

		#region Constructor

		public ProjectOptionsViewModel()
		{
			data = Globals.Instance.Data;

			OKCommand = new Command(param => OKCommandExecute());

			AddWBSItemCommand = new Command(param => AddWBSItemCommandExecute());

			ClearWBSItemCommand = new Command(param => ClearWBSItemCommandExecute(), param => ClearWBSItemCommandCanExecute);
			EditWBSItemCommand = new Command(param => EditWBSItemCommandExecute(), param => EditWBSItemCommandCanExecute);
			RemoveWBSItemCommand = new Command(param => RemoveWBSItemCommandExecute(), param => RemoveWBSItemCommandCanExecute);

			AddMachineCommand = new Command(param => AddMachineCommandExecute());

			EditMachineCommand = new Command(param => EditMachineCommandExecute(), param => EditMachineCommandCanExecute);
			RemoveMachineCommand = new Command(param => RemoveMachineCommandExecute(), param => RemoveMachineCommandCanExecute);
		}

		#endregion

		#region Public

		public List<WBSItem> WBSItems
		{
			get
			{
				if (wbsItems == null)
				{
					// Built on first read and kept until a command sets the field to null. Items
					// marked Deleted are left out, so a removed item vanishes on the next reload.
					wbsItems = data.GetAllWBSItems().Where(x => x.ObjectState != ObjectState.Deleted).ToList();
				}

				return wbsItems;
			}
		}

		public WBSItem SelectedWBSItem
		{
			get => selectedWBSItem;

			set
			{
				if (selectedWBSItem != value)
				{
					selectedWBSItem = value;

					OnPropertyChanged("SelectedWBSItem");

					// These three commands test the selection in their CanExecute, so they must be
					// told each time it changes.
					EditWBSItemCommand.ChangeCanExecute();
					RemoveWBSItemCommand.ChangeCanExecute();
					ClearWBSItemCommand.ChangeCanExecute();
				}
			}
		}

		public List<Machine> Machines
		{
			get
			{
				if (machines == null)
				{
					// Same caching as WBSItems, with the machines sorted by name for display.
					machines = data.Machines.Where(x => x.ObjectState != ObjectState.Deleted).OrderBy(x => x.Name).ToList();
				}

				return machines;
			}
		}

		public Machine SelectedMachine
		{
			get => selectedMachine;

			set
			{
				if (selectedMachine != value)
				{
					selectedMachine = value;

					OnPropertyChanged("SelectedMachine");

					EditMachineCommand.ChangeCanExecute();
					RemoveMachineCommand.ChangeCanExecute();
				}
			}
		}

		public Command OKCommand { get; }

		private void OKCommandExecute()
		{
			Navigation.Pop();
		}

		public Command AddWBSItemCommand { get; }

		private void AddWBSItemCommandExecute()
		{
			WBSItem item;

			string description;

			// A selected item becomes the parent of the new one, and its full path goes into the
			// page's description. With nothing selected, a top-level item is added.
			if (SelectedWBSItem != null)
			{
				item = data.AddWBSItem(SelectedWBSItem);

				description = string.Format(Localize.GetString("AddWBSSubItem"), Project.WBSName, SelectedWBSItem.FullName);
			}
			else
			{
				description = string.Format(Localize.GetString("AddWBSMainItem"), Project.WBSName);
				item = data.AddWBSItem();
			}

			var page = ViewFactory.CreatePage(new ProjectOptionViewModel(item, string.Format(Localize.GetString("AddWBSItem"), Project.WBSName), description));

			Navigation.Push(page);

			// Runs once the push call returns: the cache is dropped and the change raised, so the
			// bound list is read again with the new item.
			wbsItems = null;
			OnPropertyChanged("WBSItems");

			// Assigned after the reload so the new item ends up selected, which also enables edit
			// and remove.
			SelectedWBSItem = item;
		}

		public Command ClearWBSItemCommand { get; }

		private void ClearWBSItemCommandExecute()
		{
			// Reloads the list from data and clears the selection, so the next item added is a
			// top-level one.
			wbsItems = null;
			OnPropertyChanged("WBSItems");
			SelectedWBSItem = null;
		}

		private bool ClearWBSItemCommandCanExecute => SelectedWBSItem != null;

		public Command EditWBSItemCommand { get; }

		private void EditWBSItemCommandExecute()
		{
			var page = ViewFactory.CreatePage(new ProjectOptionViewModel(selectedWBSItem, string.Format(Localize.GetString("EditWBSItem"), Project.WBSName), string.Format(Localize.GetString("EditWBSItem"), Project.WBSName)));

			Navigation.Push(page);
		}

		private bool EditWBSItemCommandCanExecute => selectedWBSItem != null;

		public Command RemoveWBSItemCommand { get; }

		private void RemoveWBSItemCommandExecute()
		{
			this.DisplayQuestion(Localize.GetString("RemoveItemQuestion"), r =>
			{
				if (r)
				{
					// Runs inside the answer callback, so selectedWBSItem is read when the user
					// answers, not when the command was tapped.
					data.DeleteWBSItem(selectedWBSItem.ID);

					wbsItems = null;
					OnPropertyChanged("WBSItems");

					// Clearing the selection disables edit, remove and clear again.
					SelectedWBSItem = null;
				}
			});
		}

		private bool RemoveWBSItemCommandCanExecute => selectedWBSItem != null;

		public Command AddMachineCommand { get; }

		private void AddMachineCommandExecute()
		{
			var machine = data.AddMachine();

			var page = ViewFactory.CreatePage(new ProjectOptionViewModel(machine, Localize.GetString("AddMachine"), Localize.GetString("AddMachineDescription")));

			Navigation.Push(page);

			machines = null;
			OnPropertyChanged("Machines");

			SelectedMachine = machine;
		}

		public Command EditMachineCommand { get; }

		private void EditMachineCommandExecute()
		{
			var page = ViewFactory.CreatePage(new ProjectOptionViewModel(selectedMachine, Localize.GetString("EditMachine"), Localize.GetString("EditMachineDescription")));

			Navigation.Push(page);
		}

		private bool EditMachineCommandCanExecute => selectedMachine != null;

		public Command RemoveMachineCommand { get; }

		private void RemoveMachineCommandExecute()
		{
			this.DisplayQuestion(Localize.GetString("RemoveItemQuestion"), r =>
			{
				if (r)
				{
					data.DeleteMachine(selectedMachine.ID);

					machines = null;
					OnPropertyChanged("Machines");

					SelectedMachine = null;
				}
			});
		}

		private bool RemoveMachineCommandCanExecute => selectedMachine != null;

		#endregion
	}
}
