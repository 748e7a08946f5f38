/*
 * Shows and saves the shared application settings and can clear the temporary cache, then tells
 * the user with a localized message.
 */
using System.Windows.Input;
using CMSMobile.Helpers.Tools;
using Xamarin.Forms;

namespace CMSMobile
{
	public class SettingsViewModel : ViewModelBase
	{
		public SettingsViewModel()
		{
			Settings = Globals.Instance.Settings;

			OKCommand = new Command(param => OKCommandExecute());
			ClearCacheCommand = new Command(param => ClearCacheCommandExecute());
		}

		public Settings Settings { get; }

		#region OKCommand

		public ICommand OKCommand { get; }

		private void OKCommandExecute()
		{
			Navigation.Pop();
			// Settings is the same object as Globals.Instance.Settings, so the edits bound to it
			// are what gets saved here.
			SettingsManager.SaveSettings(Globals.Instance.Settings);
		}

		#endregion

		#region ClearCacheCommand

		public ICommand ClearCacheCommand { get; }

		private void ClearCacheCommandExecute()
		{
			Globals.Instance.Tools.ClearTempPath();
			this.DisplayMessage(Localize.GetString("CacheCleared"));
		}

		#endregion
	}
}
