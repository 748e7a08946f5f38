/*
 * Shows a QC list's non-deleted items and lets the user add, edit and remove them and clear the
 * list's checked date. The constructor copies the items into QCItems, which the add and remove
 * commands then keep in step by hand. A handler on the list refreshes the clear-date command and
 * marks the list Modified. The selected item sets whether edit and remove are enabled. Removal
 * waits for a yes answer before deleting the item through data.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CMSMobile.Helpers.Tools;
using Xamarin.Forms;

namespace CMSMobile
{
	public class QCListViewModel : ProjectViewModelBase
	{
		private readonly Data data;

		private QCItem _selectedQCItem;

		public QCListViewModel(QCList qcList)
		{
			data = Globals.Instance.Data;
			QCList = qcList;

            // QCItems is filled once here, so later changes to QCList.QCItems appear only through
            // the commands below.
            QCItems.AddRange(QCList.QCItems.Where(x => x.ObjectState != ObjectState.Deleted));

			// A New list stays New and a Deleted one stays Deleted; any other state becomes
			// Modified on any property change.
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

			OKCommand = new Command(param => OKCommandExecute());
			ClearDateCommand = new Command(param => ClearDateCommandExecute(), param => ClearDateCommandCanExecute);

			AddQCItemCommand = new Command(param => AddQCItemCommandExecute());
			EditQCItemCommand = new Command(param => EditQCItemCommandExecute(), param => EditQCItemCommandCanExecute);
			RemoveQCItemCommand = new Command(param => RemoveQCItemCommandExecute(), param => RemoveQCItemCommandCanExecute);
		}

		public ObservableCollection<QCItem> QCItems { get; } = new ObservableCollection<QCItem>();

		public QCList QCList { get; }

		public QCItem SelectedQCItem
		{
			get
			{
				return _selectedQCItem;
			}
			set
			{
				// Setting the same item again does nothing; a new value, null included, notifies
				// the view, re-evaluates edit and remove, and is passed to ScrollToItem.
				if (_selectedQCItem != value)
				{
					_selectedQCItem = value;
					OnPropertyChanged(nameof(SelectedQCItem));

					EditQCItemCommand.ChangeCanExecute();
					RemoveQCItemCommand.ChangeCanExecute();

					this.ScrollToItem(_selectedQCItem);
				}
			}
		}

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
			ClearDateCommand.ChangeCanExecute();
		}

		private bool ClearDateCommandCanExecute => QCList.CheckedOn.HasValue;

		#endregion

		#region AddQCItemCommand

		public Command AddQCItemCommand { get; }

		private void AddQCItemCommandExecute()
		{
			// The editor page is pushed before the item is added and selected, so it already sits
			// in the list underneath.
			var qcItem = data.AddQCItem(QCList.ID);
			var page = ViewFactory.CreatePage(new QCItemViewModel(qcItem));
			Navigation.Push(page);
			QCItems.Add(qcItem);
			SelectedQCItem = qcItem;
		}

		#endregion

		#region EditQCItemCommand

		public Command EditQCItemCommand { get; }

		private void EditQCItemCommandExecute()
		{
			var page = ViewFactory.CreatePage(new QCItemViewModel(_selectedQCItem));
			Navigation.Push(page);
		}

		private bool EditQCItemCommandCanExecute => _selectedQCItem != null;

		#endregion

		#region RemoveQCItemCommand

		public Command RemoveQCItemCommand { get; }

		private void RemoveQCItemCommandExecute()
		{
			// The item is deleted only on a yes answer, and _selectedQCItem is read when the
			// answer arrives.
			this.DisplayQuestion(Localize.GetString("RemoveQCItemQuestion"), r =>
			{
				if (r)
				{
					data.DeleteQCItem(_selectedQCItem.ID);
					QCItems.Remove(_selectedQCItem);
					// Clearing the selection disables edit and remove again through the setter.
					SelectedQCItem = null;
				}
			});
		}

		private bool RemoveQCItemCommandCanExecute => _selectedQCItem != null;

		#endregion
	}
}
