/*
 * View model for editing one Photo: it builds an employee picker sorted by name and a WBS picker
 * of non-deleted items behind a leading empty entry. It preselects the photo's current values and
 * writes picker changes straight back to the Photo. A change handler on the photo marks it
 * Modified and refreshes whether the photo-taken date can be cleared, and OK pops navigation.
 */
using CMSMobile.Helpers.Controls;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace CMSMobile
{
	public class PhotoViewModel : ProjectViewModelBase
	{
		#region Private

		private readonly Data data;

		private PickerItemBase _selectedWBSItem;
		private PickerItemBase _selectedEmployee;

		#endregion

		#region Constructor

		public PhotoViewModel(Photo photo)
		{
			data = Globals.Instance.Data;

			Photo = photo;
			
			Employees = new List<PickerItemBase>();

			foreach (var employee in data.Employees.OrderBy(x => x.Name))
			{
				Employees.Add(new PickerItem<Employee>(employee));

				// When no employee matches, nothing is chosen, so SelectedEmployee stays null.
				if (Photo.PhotoTakenByID == employee.ID)
				{
					_selectedEmployee = Employees.Last();
				}
			}

			// The empty entry comes first so that a photo without a WBS item has something to map
			// to; choosing it sets Photo.WBSItem to null.
			WBSItems = new List<PickerItemBase> { new EmptyPickerItem(null) };

			foreach (var item in data.GetAllWBSItems().Where(x => x.ObjectState != ObjectState.Deleted))
			{
				WBSItems.Add(new PickerItem<WBSItem>(item));

				if (Photo.WBSItem == item)
				{
					_selectedWBSItem = WBSItems.Last();
				}
			}

			Photo.PropertyChanged += (sender, e) =>
			{
				var item = sender as IEditableDatabaseItem;

				// New items stay New and Deleted items stay Deleted; only existing, live records
				// become Modified.
				if (item != null && item.ObjectState != ObjectState.New && item.ObjectState != ObjectState.Deleted)
				{
					item.ObjectState = ObjectState.Modified;
				}

				if (e.PropertyName == "PhotoTaken")
				{
					ClearPhotoTakenCommand.ChangeCanExecute();
				}
			};

			// This assignment goes through the setter, so Photo.WBSItem is set to null after the
			// change handler is already attached.
			if (_selectedWBSItem == null && WBSItems.Any())
			{
				SelectedWBSItem = WBSItems.First();
			}

			OKCommand = new Command(param => OKCommandExecute());
			ClearPhotoTakenCommand = new Command(param => ClearPhotoTakenCommandExecute(), param => ClearPhotoTakenCommandCanExecute);
		}

		#endregion

		#region Public

		public Photo Photo { get; }

		public List<PickerItemBase> Employees { get; }

		public PickerItemBase SelectedEmployee
		{
			get => _selectedEmployee;

			set
			{
				if (_selectedEmployee != value)
				{
					_selectedEmployee = value;

					Photo.PhotoTakenBy = (_selectedEmployee as PickerItem<Employee>)?.Item;
				}
			}
		}

		public List<PickerItemBase> WBSItems { get; }

		public PickerItemBase SelectedWBSItem
		{
			get => _selectedWBSItem;

			set
			{
				if (_selectedWBSItem != value)
				{
					_selectedWBSItem = value;

					Photo.WBSItem = _selectedWBSItem is EmptyPickerItem ? null : (_selectedWBSItem as PickerItem<WBSItem>).Item;
				}
			}
		}

		public Command OKCommand { get; }

		private void OKCommandExecute()
		{
			Navigation.Pop();
		}

		public Command ClearPhotoTakenCommand { get; }

		private void ClearPhotoTakenCommandExecute()
		{
			Photo.PhotoTaken = null;
		}

		/// <summary>
		/// The handler above calls ChangeCanExecute when PhotoTaken changes, so the clear button
		/// follows whether a date is set.
		/// </summary>
		private bool ClearPhotoTakenCommandCanExecute => Photo.PhotoTaken.HasValue;

		#endregion
	}
}
