/*
 * Lets the user pick one QC phase and one QC trade. Both picker lists are built once, in the
 * constructor, from the phases and trades in Globals.Instance.Data. OK can only run once both are
 * picked, and it just raises OKSelected so the subscriber can read the two selections. Cancel
 * closes the modal page itself.
 */
using CMSMobile.Helpers.Controls;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CMSMobile
{
	public class AddQCListViewModel : ViewModelBase
	{
		#region Private

		private readonly Data data;

		private PickerItemBase _selectedQCPhase;
		private PickerItemBase _selectedQCTrade;

		#endregion

		#region Constructor

		public AddQCListViewModel()
		{
			data = Globals.Instance.Data;

			QCPhases = new List<PickerItemBase>();

			foreach (var phase in data.QCPhases)
			{
				QCPhases.Add(new PickerItem<QCPhase>(phase));
			}

			// Each list is a new list of PickerItem wrappers, so phases or trades added to the
			// data later do not show until a new view model is made.
			QCTrades = new List<PickerItemBase>();

			foreach (var trade in data.QCTrades)
			{
				QCTrades.Add(new PickerItem<QCTrade>(trade));
			}

			// OK's can-execute is re-read only on ChangeCanExecute, so both selection setters call
			// it; without those calls OK would keep the state it had at construction (disabled).
			OKCommand = new Command(param => OKCommandExecute(), param => OKCommandCanExecute);

			CancelCommand = new Command(param => CancelCommandExecute());
		}

		#endregion

		#region Public

		public List<PickerItemBase> QCPhases { get; }

		public PickerItemBase SelectedQCPhase
		{
			get => _selectedQCPhase;

			set
			{
				// Setting the same item again raises nothing and leaves the command state alone.
				if (_selectedQCPhase != value)
				{
					_selectedQCPhase = value;
					OnPropertyChanged("SelectedQCPhase");

					OKCommand.ChangeCanExecute();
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

					OKCommand.ChangeCanExecute();
				}
			}
		}

		public Command OKCommand { get; }

		private void OKCommandExecute()
		{
			// OK neither closes the page nor checks the selections again; with no subscriber
			// nothing happens.
			OKSelected?.Invoke(this, EventArgs.Empty);
		}

		private bool OKCommandCanExecute => SelectedQCTrade != null && SelectedQCPhase != null;

		public Command CancelCommand { get; }

		private void CancelCommandExecute()
		{
			Navigation.PopModal();
		}

		#endregion

		#region Events

		public event EventHandler OKSelected;

		#endregion
	}
}
