/*
 * Main menu view model. Each menu entry is a Xamarin.Forms Command whose enabled state comes from
 * a private CanExecute property. That property reads IsBusy, projectLoaded and, for some entries,
 * a per-section load flag on the global Data. Executing a command usually builds a view model,
 * creates its page through ViewFactory and pushes it. Long work (update check, loading, saving)
 * runs on Task.Run workers, which set IsBusy first and clear it when done. Each such change is
 * followed by RefreshCommands, so the buttons re-query their state on the main thread.
 * ProgressVisible, Progress and ProgressText are driven by handlers attached to ProjectDataManager
 * and the update provider.
 */
using CMSMobile.Helpers.Database;
using CMSMobile.Helpers.Tools;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CMSMobile
{
    public class MainViewModel : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Preferences key read by DisplayStartupMessages; a key that was never written counts as a
        /// first start because the read defaults to true.
        /// </summary>
        private const string isFirstStartKey = "IsFirstStart";

        /// <summary>
        /// Smallest change of Progress that raises a notification; going from 0.4500 to 0.4505
        /// differs by 0.0005 and is ignored, while 0.45 to 0.46 is reported.
        /// </summary>
        private const double EPSILON = 0.001;

        #endregion

        #region Fields

        private bool isBusy = false;

        /// <summary>
        /// Set true by a finished download or a successful load of local data; Upload, Photos,
        /// Addresses, Project options and the section commands stay disabled until then.
        /// </summary>
        private bool projectLoaded = false;
        private double progress;
        private string progressText;
        private bool progressVisible;

        #endregion

        #region Constructor

        /// <summary>
        /// Each Command wraps its CanExecute property in a lambda, so the property is evaluated
        /// anew whenever RefreshCommands calls ChangeCanExecute; the command parameter is ignored
        /// by every command here.
        /// </summary>
        public MainViewModel()
            : base()
        {
            DownloadCommand = new Command(
                execute: (param) => DownloadCommandExecute(),
                canExecute: (param) => DownloadCommandCanExecute);
            UploadCommand = new Command(
                execute: (param) => UploadCommandExecute(),
                canExecute: (param) => UploadCommandCanExecute);
            DailyReportsCommand = new Command(
                execute: (param) => DailyReportsCommandExecute(),
                canExecute: (param) => DailyReportsCommandCanExecute);
            DeficienciesCommand = new Command(
                execute: (param) => DeficienciesCommandExecute(),
                canExecute: (param) => DeficienciesCommandCanExecute);
            PhotosCommand = new Command(
                execute: (param) => PhotosCommandExecute(),
                canExecute: (param) => PhotosCommandCanExecute);
            DrawingsCommand = new Command(
                execute: (param) => DrawingsCommandExecute(),
                canExecute: (param) => DrawingsCommandCanExecute);
            QCListsCommand = new Command(
                execute: (param) => QCListsCommandExecute(),
                canExecute: (param) => QCListsCommandCanExecute);
            AddressesCommand = new Command(
                execute: (param) => AddressesCommandExecute(),
                canExecute: (param) => AddressesCommandCanExecute);
            ProjectOptionsCommand = new Command(
                execute: (param) => ProjectOptionsCommandExecute(),
                canExecute: (param) => ProjectOptionsCommandCanExecute);
            SettingsCommand = new Command(
                execute: (param) => SettingsCommandExecute(),
                canExecute: (param) => SettingsCommandCanExecute);
            InformationCommand = new Command(
                execute: (param) => InformationCommandExecute(),
                canExecute: (param) => InformationCommandCanExecute);
            CheckForUpdatesCommand = new Command(
                execute: (param) => CheckForUpdatesCommandExecute(),
                canExecute: (param) => CheckForUpdatesCommandCanExecute);
            ExitCommand = new Command(
                execute: (param) => ExitCommandExecute(),
                canExecute: (param) => ExitCommandCanExecute);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting IsBusy alone does not enable or disable any button; every caller pairs it with
        /// RefreshCommands so the command states follow.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            private set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
        }

        /// <summary>
        /// Computed from the global Data, so it has no backing field and no setter that notifies;
        /// code that loads a project must raise OnPropertyChanged(nameof(ProjectName)) itself. With
        /// no Data or no Project it shows the localized NoProjectLoaded text in parentheses.
        /// </summary>
        public string ProjectName
        {
            get
            {
                return Data?.Project != null
                    ? Data.Project.Name
                    : $"({Localize.GetString("NoProjectLoaded")})";
            }
        }

        public bool ProgressVisible
        {
            get
            {
                return progressVisible;
            }
            private set
            {
                if (progressVisible != value)
                {
                    progressVisible = value;
                    OnPropertyChanged(nameof(ProgressVisible));
                }
            }
        }

        /// <summary>
        /// Stored as a fraction by the ProjectDataManager handlers, which divide the reported
        /// percentage by 100, so 45 becomes 0.45.
        /// </summary>
        public double Progress
        {
            get
            {
                return progress;
            }
            private set
            {
                if (Math.Abs(progress - value) > EPSILON)
                {
                    progress = value;
                    OnPropertyChanged(nameof(Progress));
                }
            }
        }

        public string ProgressText
        {
            get
            {
                return progressText;
            }
            private set
            {
                if (progressText != value)
                {
                    progressText = value;
                    OnPropertyChanged(nameof(ProgressText));
                }
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Read through Globals.Instance.Data on every access instead of being cached, so a project
        /// replaced by a download or a load is seen at once; it can be null, which the download,
        /// upload and exit paths check.
        /// </summary>
        private Data Data
        {
            get
            {
                return Globals.Instance.Data;
            }
        }

        #endregion

        #region Commands

        // Download

        public Command DownloadCommand { get; }

        /// <summary>
        /// Settings are checked first, and a failure aborts with an error; permissions are checked
        /// next on both remaining paths. With a project already in memory the user must confirm
        /// replacing it, and declining leaves everything as it was.
        /// </summary>
        private void DownloadCommandExecute()
        {
            // Do we have all required settings?

            if (!CheckSettings())
            {
                return;
            }

            // Check permissions

            CheckPermissions();

            // Is project already loaded?

            if (Data == null || Data.Project == null)
            {
                StartDownload();
                return;
            }

            DisplayQuestion(Localize.GetString("ProjectAlreadyLoadedMessage"), (r) =>
            {
                if (r)
                {
                    StartDownload();
                }
            });
        }

        /// <summary>
        /// The download page reports success through ProjectLoaded. The handler marks the project
        /// as loaded, refreshes the title and the command states, closes the download page, and
        /// then clears local project data through ClearLocalData, which reports its own errors
        /// instead of throwing.
        /// </summary>
        private void StartDownload()
        {
            var downloadViewModel = new DownloadViewModel();
            downloadViewModel.ProjectLoaded += (sender, e) =>
            {
                projectLoaded = true;
                OnPropertyChanged(nameof(ProjectName));
                RefreshCommands();
                Navigation.Pop();
                ClearLocalData();
            };
            var page = ViewFactory.CreatePage(downloadViewModel);
            Navigation.Push(page);
        }

        /// <summary>
        /// Download needs no project, only a page that is not busy.
        /// </summary>
        private bool DownloadCommandCanExecute
        {
            get
            {
                return !IsBusy;
            }
        }

        // Upload

        public Command UploadCommand { get; }

        /// <summary>
        /// Unlike download, a missing project ends this command silently; the button is normally
        /// disabled then anyway, because UploadCommandCanExecute needs projectLoaded.
        /// </summary>
        private void UploadCommandExecute()
        {
            // Do we have all required settings?

            if (!CheckSettings())
            {
                return;
            }

            // Check permissions

            CheckPermissions();

            // Do we have data to upload?

            if (Data == null || Data.Project == null)
            {
                return;
            }

            var uploadViewModel = new UploadViewModel();
            var page = ViewFactory.CreatePage(uploadViewModel);
            page.BindingContext = uploadViewModel;
            Navigation.Push(page);
        }

        private bool UploadCommandCanExecute
        {
            get
            {
                return !IsBusy && projectLoaded;
            }
        }

        // Daily reports

        public Command DailyReportsCommand { get; }

        private void DailyReportsCommandExecute()
        {
            var dailyReportsViewModel = new DailyReportsViewModel();
            var page = ViewFactory.CreatePage(dailyReportsViewModel);
            page.BindingContext = dailyReportsViewModel;
            Navigation.Push(page);
        }

        /// <summary>
        /// Data.DailyReportsLoaded is read only once projectLoaded is true, because &amp;&amp;
        /// stops at the first false operand; the same holds for the other section flags.
        /// </summary>
        private bool DailyReportsCommandCanExecute
        {
            get
            {
                return !IsBusy && projectLoaded && Data.DailyReportsLoaded;
            }
        }

        // Deficiencies

        public Command DeficienciesCommand { get; }

        private void DeficienciesCommandExecute()
        {
            var deficienciesViewModel = new DeficienciesViewModel();
            var page = ViewFactory.CreatePage(deficienciesViewModel);
            page.BindingContext = deficienciesViewModel;
            Navigation.Push(page);
        }

        private bool DeficienciesCommandCanExecute
        {
            get
            {
                return !IsBusy && projectLoaded && Data.DeficienciesLoaded;
            }
        }

        // Photos

        public Command PhotosCommand { get; }

        private void PhotosCommandExecute()
        {
            var photosViewModel = new PhotosViewModel();
            var page = ViewFactory.CreatePage(photosViewModel);
            page.BindingContext = photosViewModel;
            Navigation.Push(page);
        }

        /// <summary>
        /// Photos, addresses and project options need only a loaded project, with no per-section
        /// flag.
        /// </summary>
        private bool PhotosCommandCanExecute
        {
            get
            {
                return !IsBusy && projectLoaded;
            }
        }

        // Drawings

        public Command DrawingsCommand { get; }

        private void DrawingsCommandExecute()
        {
            var drawingsViewModel = new DrawingsViewModel();
            var page = ViewFactory.CreatePage(drawingsViewModel);
            page.BindingContext = drawingsViewModel;
            Navigation.Push(page);
        }

        private bool DrawingsCommandCanExecute
        {
            get
            {
                return !IsBusy && projectLoaded && Data.DrawingsLoaded;
            }
        }

        // QCLists

        public Command QCListsCommand { get; }

        private void QCListsCommandExecute()
        {
            var qcListsViewModel = new QCListsViewModel();
            var page = ViewFactory.CreatePage(qcListsViewModel);
            page.BindingContext = qcListsViewModel;
            Navigation.Push(page);
        }

        private bool QCListsCommandCanExecute
        {
            get
            {
                return !IsBusy && projectLoaded && Data.QCListsLoaded;
            }
        }

        // Addresses

        public Command AddressesCommand { get; }

        private void AddressesCommandExecute()
        {
            var addressesViewModel = new AddressesViewModel();
            var page = ViewFactory.CreatePage(addressesViewModel);
            page.BindingContext = addressesViewModel;
            Navigation.Push(page);
        }

        private bool AddressesCommandCanExecute
        {
            get
            {
                return !IsBusy && projectLoaded;
            }
        }

        // Project options

        public Command ProjectOptionsCommand { get; }

        private void ProjectOptionsCommandExecute()
        {
            var projectOptionsViewModel = new ProjectOptionsViewModel();
            var page = ViewFactory.CreatePage(projectOptionsViewModel);
            page.BindingContext = projectOptionsViewModel;
            Navigation.Push(page);
        }

        private bool ProjectOptionsCommandCanExecute
        {
            get
            {
                return !IsBusy && projectLoaded;
            }
        }

        // Settings

        public Command SettingsCommand { get; }

        private void SettingsCommandExecute()
        {
            var settingsViewModel = new SettingsViewModel();
            var page = ViewFactory.CreatePage(settingsViewModel);
            page.BindingContext = settingsViewModel;
            Navigation.Push(page);
        }

        /// <summary>
        /// Settings, information, the update check and exit stay available without a project and
        /// are blocked only while busy.
        /// </summary>
        private bool SettingsCommandCanExecute
        {
            get
            {
                return !IsBusy;
            }
        }

        // Informations

        public Command InformationCommand { get; }

        private void InformationCommandExecute()
        {
            var informationViewModel = new InformationViewModel();
            var page = ViewFactory.CreatePage(informationViewModel);
            page.BindingContext = informationViewModel;
            Navigation.Push(page);
        }

        private bool InformationCommandCanExecute
        {
            get
            {
                return !IsBusy;
            }
        }

        // Check for update

        public Command CheckForUpdatesCommand { get; }

        /// <summary>
        /// Runs the version check off the UI thread; IsBusy stays true until the check fails, the
        /// user declines, no update exists, or the download completes.
        /// </summary>
        private void CheckForUpdatesCommandExecute()
        {
            // IsBusy is set on the calling thread before the worker starts, so the menu is
            // disabled for the whole check.
            IsBusy = true;
            RefreshCommands();
            Task.Run(() =>
            {
                var serviceProvider = new UpdateServiceProvider();

                Version latestVersion, thisVersion;
                try
                {
                    latestVersion = UpdateServiceProvider.GetLatestVersion();
                    // Constructing a Version from a malformed version string throws, and the catch
                    // below reports that the same way as a failed server call.
                    thisVersion = new Version(Globals.Instance.Tools.GetVersion());
                }
                catch (Exception ex)
                {
                    // A check that cannot be made is reported and leaves the page usable.
                    DisplayError(ex.Message);
                    IsBusy = false;
                    RefreshCommands();
                    return;
                }

                // Version compares component by component as numbers, so 1.2.10 is newer than
                // 1.2.9; an equal or older server version just ends the busy state without a
                // message.
                if (latestVersion > thisVersion)
                {
                    var message = string.Format(Localize.GetString("DownloadUpdateQuestion"), latestVersion);
                    // IsBusy stays set while the question waits for an answer, so no other command
                    // can start meanwhile.
                    DisplayQuestion(message, (r) =>
                    {
                        if (r)
                        {
                            var downloadUri = UpdateServiceProvider.GetDownloadURI();

                            ProgressVisible = true;
                            ProgressText = "Downloading...";

                            // Both handlers are attached before DownloadUpdate is called, so no
                            // progress or completion event raised by the download is missed.
                            serviceProvider.DownloadComplete += Provider_DownloadComplete;
                            serviceProvider.DownloadProgress += (s, e) => 
                            {
                                // The provider's value is stored as is, unlike the
                                // ProjectDataManager handlers, which divide by 100.
                                Progress = e.Item;
                            };

                            serviceProvider.DownloadUpdate(downloadUri);
                        }
                        else
                        {
                            // Declining resets the busy state and hides the progress UI, reaching
                            // the same idle state as the other ends of the check.
                            IsBusy = false;
                            ProgressVisible = false;
                            ProgressText = null;
                            RefreshCommands();
                        }
                    });
                }
                else
                {
                    IsBusy = false;
                    RefreshCommands();
                }
            });
        }

        /// <summary>
        /// Detaches itself from the provider before resetting the busy and progress state, then
        /// opens the file named by e.Item.
        /// </summary>
        private void Provider_DownloadComplete(object sender, ItemEventArgs<string> e)
        {
            (sender as UpdateServiceProvider).DownloadComplete -= Provider_DownloadComplete;
            IsBusy = false;
            ProgressVisible = false;
            ProgressText = null;
            RefreshCommands();
            Globals.Instance.Tools.OpenExternalFile(e.Item);
        }

        private bool CheckForUpdatesCommandCanExecute
        {
            get
            {
                return !IsBusy;
            }
        }

        // Exit

        public Command ExitCommand { get; }

        private void ExitCommandExecute()
        {
            // Two questions in turn. The first asks whether to exit; the second, asked only when a
            // project is in memory, asks whether to save before closing. With no project the app
            // closes at once, and answering no to saving closes without saving.
            DisplayQuestion(Localize.GetString("ExitQuestion"), (r) =>
            {
                if (r)
                {
                    if (Data == null || Data.Project == null)
                    {
                        Globals.Instance.Tools.CloseApp();
                        return;
                    }
                    // The callback is async so the save can be awaited on a worker while the UI
                    // thread stays free.
                    DisplayQuestion(Localize.GetString("SaveAndExitQuestion"), async (res) =>
                    {
                        if (res)
                        {
                            IsBusy = true;
                            RefreshCommands();
                            // Saving runs off the UI thread; CloseApp is called only after
                            // SaveData returns, and a failed save shows an error and keeps the app
                            // open and usable.
                            await Task.Run(() =>
                            {
                                SaveLocalData(() =>
                                {
                                    Globals.Instance.Tools.CloseApp();
                                });
                            });
                            IsBusy = false;
                            RefreshCommands();
                        }
                        else
                        {
                            Globals.Instance.Tools.CloseApp();
                        }
                    });
                }
            });
        }

        private bool ExitCommandCanExecute
        {
            get
            {
                return !IsBusy;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the first-start message and then offers to reload locally saved project data, in
        /// that order.
        /// </summary>
        internal void DoStartupTasks()
        {
            DisplayStartupMessages();
            CheckForLocalData();
        }

        /// <summary>
        /// Callers include Task.Run workers, so the re-queries are posted to the main thread with
        /// BeginInvokeOnMainThread and run later, not before this method returns. All thirteen
        /// commands are listed; a new command must be added here to follow IsBusy and
        /// projectLoaded.
        /// </summary>
        private void RefreshCommands()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DownloadCommand.ChangeCanExecute();
                UploadCommand.ChangeCanExecute();
                DailyReportsCommand.ChangeCanExecute();
                DeficienciesCommand.ChangeCanExecute();
                PhotosCommand.ChangeCanExecute();
                DrawingsCommand.ChangeCanExecute();
                QCListsCommand.ChangeCanExecute();
                AddressesCommand.ChangeCanExecute();
                ProjectOptionsCommand.ChangeCanExecute();
                SettingsCommand.ChangeCanExecute();
                InformationCommand.ChangeCanExecute();
                CheckForUpdatesCommand.ChangeCanExecute();
                ExitCommand.ChangeCanExecute();
            });
        }

        private void DisplayStartupMessages()
        {
            // Get returns the default true while the key has never been written, so the info is
            // shown once; the flag is written false right after.
            if (Xamarin.Essentials.Preferences.Get(isFirstStartKey, true))
            {
                DisplayMessage(Localize.GetString("StartupInfo"));
                Xamarin.Essentials.Preferences.Set(isFirstStartKey, false);
            }
        }

        private void CheckForLocalData()
        {
            // The handlers are attached before LoadData runs, so its progress drives the shared
            // bar. ProgressStart resets Progress to 0 and shows the bar, each Progress event turns
            // a percentage into a fraction (45 becomes 0.45) and updates the text, and ProgressEnd
            // hides the bar.
            var dataManager = new ProjectDataManager();
            dataManager.ProgressStart += (s, args) =>
            {
                Progress = 0;
                ProgressVisible = true;
            };
            dataManager.ProgressEnd += (s, args) =>
            {
                ProgressVisible = false;
            };
            dataManager.Progress += (s, args) =>
            {
                Progress = args.Progress / 100d;
                ProgressText = args.Message;
            };
            var localProject = dataManager.LocalProjectName;
            // A null, empty or whitespace name means there is nothing to offer, and the user is
            // not asked.
            if (!string.IsNullOrWhiteSpace(localProject))
            {
                var message = string.Format(Localize.GetString("LoadDataQuestion"), localProject);
                DisplayQuestion(message, (r) =>
                {
                    if (r)
                    {
                        IsBusy = true;
                        RefreshCommands();
                        Task.Run(() =>
                        {
                            // Loads on a worker thread; projectLoaded is set only after Data is
                            // replaced, so commands never see the new flag with old data. A load
                            // that fails is reported and leaves no project loaded.
                            try
                            {
                                Globals.Instance.Data = dataManager.LoadData();
                                projectLoaded = true;
                                OnPropertyChanged(nameof(ProjectName));
                            }
                            catch (Exception ex)
                            {
                                DisplayError(ex.Message);
                            }
                            IsBusy = false;
                            RefreshCommands();
                        });
                    }
                    else
                    {
                        // Declining the load discards the locally stored project data.
                        dataManager.ClearData();
                    }
                });
            }
        }

        /// <summary>
        /// Saves the current Data with the same progress wiring as loading, then runs action only
        /// if SaveData returned without throwing. An exception from SaveData or from action is
        /// shown through DisplayError and not rethrown, so the exit path's await completes either
        /// way.
        /// </summary>
        private void SaveLocalData(Action action)
        {
            try
            {
                var dataManager = new ProjectDataManager();
                dataManager.ProgressStart += (s, args) =>
                {
                    Progress = 0;
                    ProgressVisible = true;
                };
                dataManager.ProgressEnd += (s, args) =>
                {
                    ProgressVisible = false;
                };
                dataManager.Progress += (s, args) =>
                {
                    Progress = args.Progress / 100d;
                    ProgressText = args.Message;
                };
                dataManager.SaveData(Data);
                action?.Invoke();
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }
        }

        /// <summary>
        /// Uses the same progress wiring for clearing; any error is displayed and never thrown, so
        /// the ProjectLoaded handler that calls this finishes its remaining steps.
        /// </summary>
        private void ClearLocalData()
        {
            try
            {
                var dataManager = new ProjectDataManager();
                dataManager.ProgressStart += (s, args) =>
                {
                    Progress = 0;
                    ProgressVisible = true;
                };
                dataManager.ProgressEnd += (s, args) =>
                {
                    ProgressVisible = false;
                };
                dataManager.Progress += (s, args) =>
                {
                    Progress = args.Progress / 100d;
                    ProgressText = args.Message;
                };
                dataManager.ClearData();
            }
            catch (Exception ex)
            {
                DisplayError(ex.Message);
            }
        }

        /// <summary>
        /// Only WebServiceUri is required; a null, empty or whitespace value shows the
        /// NoSettingsError text and stops download and upload before permissions are checked.
        /// </summary>
        private bool CheckSettings()
        {
            // Check that we have all required settings.

            if (string.IsNullOrWhiteSpace(Globals.Instance.Settings.WebServiceUri))
            {
                DisplayError(Localize.GetString("NoSettingsError"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resolves the platform implementation of IPermissionHelper through DependencyService on
        /// each call.
        /// </summary>
        private static void CheckPermissions()
        {
            DependencyService.Get<IPermissionHelper>().CheckRequiredPermissions();
        }

        #endregion
    }
}
