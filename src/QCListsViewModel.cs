/*
 * Shows the project's QC lists under a text, phase and trade filter, and lets the user add, edit
 * and remove them. _allQCLists holds every list not marked Deleted. QCLists is the filtered copy
 * the page binds to, rebuilt by Search whenever the search text or a picker changes. Adding goes
 * through a modal picker page whose OK event creates the list and opens the plain or the
 * pivot-table editor.
 */
using CMSMobile.Helpers.Controls;
using CMSMobile.Helpers.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace CMSMobile
{
	public class QCListsViewModel : ProjectViewModelBase
	{
		#region Private

		private readonly Data data;

		private readonly List<QCList> _allQCLists;
		private QCList _selectedQCList;

		private string _searchText;

		private PickerItemBase _selectedQCPhase;
		private PickerItemBase _selectedQCTrade;

		#endregion

		#region Constructor

		public QCListsViewModel()
		{
			data =  Globals.Instance.Data;

			// data.QCLists may be null; an empty list is used then, so the filter and add code
			// always have a list to work on.
			_allQCLists = data.QCLists == null ? new List<QCList>() : data.QCLists.Where(x => x.ObjectState != ObjectState.Deleted).ToList();

			QCLists.AddRange(_allQCLists);

			// The empty entry at the top lets the user turn the phase filter off again;
			// FilterDelegate treats it like no selection.
			QCPhases = new List<PickerItemBase> { new EmptyPickerItem(null) };

			foreach (var phase in data.QCPhases)
			{
				QCPhases.Add(new PickerItem<QCPhase>(phase));
			}

			QCTrades = new List<PickerItemBase> { new EmptyPickerItem(null) };

			foreach (var trade in data.QCTrades)
			{
				QCTrades.Add(new PickerItem<QCTrade>(trade));
			}

			OKCommand = new Command(param => OKCommandExecute());

			AddQCListCommand = new Command(param => AddQCListCommandExecute());
			AddPivotTableCommand = new Command(param => AddPivotTableCommandExecute());

			EditQCListCommand = new Command(param => EditQCListCommandExecute(), param => EditQCListCommandCanExecute);
			RemoveQCListCommand = new Command(param => RemoveQCListCommandExecute(), param => RemoveQCListCommandCanExecute);
		}

		#endregion

		#region Public

		public ObservableCollection<QCList> QCLists { get; } = new ObservableCollection<QCList>();

		public QCList SelectedQCList
		{
			get => _selectedQCList;

			set
			{
				if (_selectedQCList != value)
				{
					_selectedQCList = value;
					OnPropertyChanged("SelectedQCList");

					EditQCListCommand.ChangeCanExecute();
					RemoveQCListCommand.ChangeCanExecute();

					// Sent on every change, including a change to null, so the page's list scrolls
					// to the new selection.
					this.ScrollToItem(_selectedQCList);
				}
			}
		}

		public List<PickerItemBase> QCPhases { get; }

		public PickerItemBase SelectedQCPhase
		{
			get => _selectedQCPhase;

			set
			{
				if (_selectedQCPhase != value)
				{
					_selectedQCPhase = value;
					OnPropertyChanged("SelectedQCPhase");
					Search();
				}
			}
		}

		public List<PickerItemBase> QCTrades { get; }

		public PickerItemBase SelectedQCTrade
		{
			get => _selectedQCTrade;

			set
			{
				if (_selectedQCTrade != value)
				{
					_selectedQCTrade = value;
					OnPropertyChanged("SelectedQCTrade");
					Search();
				}
			}
		}

		public string SearchText
		{
			get => _searchText;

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

		public Command AddQCListCommand { get; }

		private void AddQCListCommandExecute()
		{
			var model = new AddQCListViewModel();

			var page = ViewFactory.CreatePage(model);

			// Subscribed before the modal page is pushed, so the OK press is caught. The modal is
			// popped first in every case.
			model.OKSelected += (sender, e) =>
			{
				Navigation.PopModal();

				// A picker left unset cancels the add. An EmptyPickerItem choice passes this test
				// and reaches AddQCList as null, because the as casts yield null for it.
				if (model.SelectedQCPhase == null || model.SelectedQCTrade == null)
				{
					return;
				}

				var qcList = data.AddQCList((model.SelectedQCPhase as PickerItem<QCPhase>)?.Item, (model.SelectedQCTrade as PickerItem<QCTrade>)?.Item);
				qcList.IsMatrix = false;

				var qcListPage = ViewFactory.CreatePage(new QCListViewModel(qcList));

				Navigation.Push(qcListPage);

				// Added to the full list even when filtered out, so it shows up once the filter
				// changes.
				_allQCLists.Add(qcList);

				if (this.FilterDelegate(qcList))
				{
					QCLists.Add(qcList);

					SelectedQCList = qcList;
				}
			};

			Navigation.PushModal(page);
		}

		public Command AddPivotTableCommand { get; }

		private void AddPivotTableCommandExecute()
		{
			var model = new AddQCListViewModel();

			var page = ViewFactory.CreatePage(model);

			model.OKSelected += (sender, e) =>
			{
				Navigation.PopModal();

				if (model.SelectedQCPhase == null || model.SelectedQCTrade == null)
				{
					return;
				}

				var qcList = data.AddQCList((model.SelectedQCPhase as PickerItem<QCPhase>)?.Item, (model.SelectedQCTrade as PickerItem<QCTrade>)?.Item);
				qcList.IsMatrix = true;

				var qcListPage = ViewFactory.CreatePage(new QCPivotTableViewModel(qcList));

				Navigation.Push(qcListPage);

				_allQCLists.Add(qcList);

				if (this.FilterDelegate(qcList))
				{
					QCLists.Add(qcList);

					SelectedQCList = qcList;
				}
			};

			Navigation.PushModal(page);
		}

		public Command EditQCListCommand { get; }

		private void EditQCListCommandExecute()
		{
			ViewModelBase model;

			// IsMatrix picks the editor: plain lists open in QCListViewModel, pivot tables in
			// QCPivotTableViewModel.
			if (!_selectedQCList.IsMatrix)
			{
				model = new QCListViewModel(_selectedQCList);
			}
			else
			{
				model = new QCPivotTableViewModel(_selectedQCList);
			}

			var page = ViewFactory.CreatePage(model);

			Navigation.Push(page);

			// Checked right after the push, which does not wait for the page to close; edits made
			// there reach the filter at the next search.
			if (!this.FilterDelegate(_selectedQCList))
			{
				QCLists.Remove(_selectedQCList);
				SelectedQCList = null;
			}
		}

		private bool EditQCListCommandCanExecute => _selectedQCList != null;

		public Command RemoveQCListCommand { get; }

		private void RemoveQCListCommandExecute()
		{
			this.DisplayQuestion(Localize.GetString("RemoveQCListQuestion"), r =>
			{
				if (r)
				{
					// Removed from data and from both lists, so a later Search does not bring it
					// back.
					data.DeleteQCList(_selectedQCList.ID);
					_allQCLists.Remove(_selectedQCList);

					QCLists.Remove(_selectedQCList);

					SelectedQCList = null;
				}
			});
		}

		private bool RemoveQCListCommandCanExecute => _selectedQCList != null;

		private void Search()
		{
			// Rebuilt from _allQCLists rather than narrowed, so loosening a filter brings hidden
			// lists back.
			QCLists.Clear();

			QCLists.AddRange(_allQCLists.Where(FilterDelegate));

			// A selection that is filtered out is dropped, which also disables edit and remove.
			if (!QCLists.Contains(SelectedQCList))
			{
				SelectedQCList = null;
			}
		}

		#endregion

		#region Private methods

		private bool FilterDelegate(QCList item)
		{
			// Case-insensitive substring match on the name: the text "wall" keeps "Shear Wall A"
			// and drops "Roof". A list with no name fails any non-blank search, and blank text
			// does not filter.
			if (!string.IsNullOrWhiteSpace(_searchText))
			{
				var searchText = _searchText.ToLower();

				if (string.IsNullOrWhiteSpace(item.Name) || !item.Name.ToLower().Contains(searchText))
				{
					return false;
				}
			}

			// Null or the empty entry means any phase; otherwise the list's QCPhase is compared
			// with the picked phase using != and must match.
			if (SelectedQCPhase != null && !(SelectedQCPhase is EmptyPickerItem))
			{
				if (item.QCPhase != (SelectedQCPhase as PickerItem<QCPhase>).Item)
				{
					return false;
				}
			}

			// Same rule for the trade; all three tests must pass for a list to be shown.
			if (SelectedQCTrade != null && !(SelectedQCTrade is EmptyPickerItem))
			{
				if (item.QCTrade != (SelectedQCTrade as PickerItem<QCTrade>).Item)
				{
					return false;
				}
			}

			return true;
		}

		#endregion
	}
}
