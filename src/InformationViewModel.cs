/*
 * Supplies the about page: app version, current year, website and minimum web API version. Its
 * commands close the page, open the website and check for a newer release. The update check runs
 * on a worker thread and sets IsBusy for its duration. Through RefreshCommands, that disables all
 * three commands until the check completes.
 */
using System;
using System.Text;
using CMSMobile.Helpers.Tools;
using Xamarin.Forms;

namespace CMSMobile
{
    public class InformationViewModel : ViewModelBase
    {
        private bool _isBusy;

        public InformationViewModel()
        {
            OKCommand = new Command(
                execute: _ => OKCommandExecute(),
                canExecute: _ => OKCommandCanExecute);

            OpenWebsiteCommand = new Command(
                execute: _ => OpenWebsiteCommandExecute(),
                canExecute: _ => OpenWebsiteCommandCanExecute);

            CheckForUpdatesCommand = new Command(
                execute: _ => CheckForUpdatesCommandExecute(),
                canExecute: _ => CheckForUpdatesCommandCanExecute);
        }

        // Properties

        public string Version => Globals.Instance.Tools.GetVersion();
        public string Year => DateTime.Now.Year.ToString();
        public string Website => "http://www.vendor-site.example";
        public string APIVersion => Globals.MinimumWebAPI.ToString(3);

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged("IsBusy");
                    // Every command's enabled state depends on IsBusy, so each one is rechecked on
                    // a change.
                    RefreshCommands();
                }
            }
        }

        // Commands

        public Command OKCommand { get; }

        private void OKCommandExecute()
        {
            Navigation.Pop();
        }

        public bool OKCommandCanExecute => !IsBusy;

        public Command OpenWebsiteCommand { get; }

        private void OpenWebsiteCommandExecute()
        {
            Globals.Instance.Tools.ShowWebsite(Website);
        }

        public bool OpenWebsiteCommandCanExecute => !IsBusy;

        public Command CheckForUpdatesCommand { get; }

        private void CheckForUpdatesCommandExecute()
        {
            IsBusy = true;

            // The task is not awaited; the command returns at once, and IsBusy is cleared from
            // inside the task when it finishes.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    var latest = UpdateServiceProvider.GetLatestVersion();
                    // The installed version string must parse as a Version; otherwise the check
                    // fails like an unreachable service, with an error.
                    var version = new Version(Globals.Instance.Tools.GetVersion());

                    // Only a strictly newer release prompts for download; an equal one reports up
                    // to date.
                    if (latest > version)
                    {
                        this.DisplayQuestion(string.Format(Localize.GetString("DownloadUpdateQuestion"), latest), (r) =>
                        {
                            if (r)
                                Globals.Instance.Tools.ShowWebsite(Website);
                        });
                    }
                    else
                    {
                        this.DisplayMessage(Localize.GetString("VersionUpToDate"));
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the lookup or from parsing the version are shown as their
                    // message, and the task goes on to clear IsBusy.
                    this.DisplayError(ex.Message);
                }

                // Set on the UI thread, so the property change and command refresh happen there.
                Device.BeginInvokeOnMainThread(() => IsBusy = false);
            });
        }

        public bool CheckForUpdatesCommandCanExecute => !IsBusy;

        // Methods

        private void RefreshCommands()
        {
            OKCommand.ChangeCanExecute();
            CheckForUpdatesCommand.ChangeCanExecute();
            OpenWebsiteCommand.ChangeCanExecute();
        }
    }
}
