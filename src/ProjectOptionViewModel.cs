/*
 * View model for editing a single option under a caller-supplied title and description. When the
 * option is an EditableDatabaseItem, any property change marks it Modified unless it is New or
 * Deleted. OK pops navigation.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace CMSMobile
{
	public class ProjectOptionViewModel : ViewModelBase
	{
		#region Constructor

		public ProjectOptionViewModel(IOption option, string title, string description)
		{
			Option = option;

			Title = title;
			Description = description;

			// Options of other types get no handler, so this view model does not track their
			// edits.
			if (Option is EditableDatabaseItem)
			{
				(Option as EditableDatabaseItem).PropertyChanged += (sender, e) =>
				{
					var item = sender as IEditableDatabaseItem;

					if (item != null && item.ObjectState != ObjectState.New && item.ObjectState != ObjectState.Deleted)
					{
						item.ObjectState = ObjectState.Modified;
					}
				};
			}

			OKCommand = new Command(param => OKCommandExecute());
		}

		#endregion

		#region Public

		public string Title { get; private set; }
		public string Description { get; private set; }

		public IOption Option { get; }

		public Command OKCommand { get; }

		private void OKCommandExecute()
		{
			Navigation.Pop();
		}

		#endregion
	}
}
