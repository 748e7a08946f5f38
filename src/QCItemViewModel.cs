/*
 * View model for editing one QC item: it lists non-deleted WBS items behind a leading empty entry,
 * preselects the item's current one, and writes picker changes back to the QC item. Any property
 * change marks the item Modified unless it is New or Deleted. The photos command opens the item's
 * photo screen and turns each chosen file into a photo.
 */
using CMSMobile.Helpers.Controls;
using System.Linq;
using Xamarin.Forms;

namespace CMSMobile
{
	public class QCItemViewModel : ProjectViewModelBase
	{
		#region Private

		private readonly Data data;

		private PickerItemBase _selectedWBSItem;

		private Photo _lastPhoto;

		#endregion

		#region Constructor

		public QCItemViewModel(QCItem qcItem)
		{
			data = Globals.Instance.Data;

			QCItem = qcItem;
			
			WBSItems = new System.Collections.Generic.List<PickerItemBase> { new EmptyPickerItem(null) };

			foreach (var item in data.GetAllWBSItems().Where(x => x.ObjectState != ObjectState.Deleted))
			{
				WBSItems.Add(new PickerItem<WBSItem>(item));

				// Unlike PhotoViewModel, no fallback selects the empty entry here, so
				// SelectedWBSItem stays null when nothing matches.
				if (QCItem.WBSItem == item)
				{
					_selectedWBSItem = WBSItems.Last();
				}
			}

			QCItem.PropertyChanged += (sender, e) =>
			{
				var item = sender as IEditableDatabaseItem;

				if (item != null && item.ObjectState != ObjectState.New && item.ObjectState != ObjectState.Deleted)
				{
					item.ObjectState = ObjectState.Modified;
				}
			};

			OKCommand = new Command(param => OKCommandExecute());

			PhotosCommand = new Command(param => PhotosCommandExecute(), param => PhotosCommandCanExecute);
		}

		#endregion

		#region Public

		public QCItem QCItem { get; }

		public System.Collections.Generic.List<PickerItemBase> WBSItems { get; }

		public PickerItemBase SelectedWBSItem
		{
			get => _selectedWBSItem;

			set
			{
				if (_selectedWBSItem != value)
				{
					_selectedWBSItem = value;

					QCItem.WBSItem = _selectedWBSItem is EmptyPickerItem ? null : (_selectedWBSItem as PickerItem<WBSItem>).Item;
				}
			}
		}

		public Command OKCommand { get; }

		private void OKCommandExecute()
		{
			Navigation.Pop();
		}

		public Command PhotosCommand { get; }

		private void PhotosCommandExecute()
		{
			Globals.Instance.Tools.ShowItemPhotos(QCItem, fileName =>
			{
				// The previous photo created by this view model is passed in with each new file,
				// and the result replaces it. The new photo's ID is returned to the photo screen's
				// callback.
				_lastPhoto = data.AddPhotoFromFile(fileName, _lastPhoto);

				return _lastPhoto.ID;
			});
		}

		private bool PhotosCommandCanExecute => true;

		#endregion
	}
}
