/*
 * Lets the user pick a project from the web service and download it into the app's global data.
 * The constructor wires the data manager's progress and message events to bindable properties,
 * then starts RefreshProjects. That method checks the API version and fills Projects, along with a
 * copy kept for search filtering. IsBusy disables all three commands while work runs. OK loads the
 * project's basic data and pushes a module selection page. That page's OK runs the full download
 * and raises ProjectLoaded; a failure or a cancel puts back the previous global data and project.
 */
using CMSMobile.Helpers.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CMSMobile
{
    public class DownloadViewModel : ViewModelBase
    {
        /// <summary>
        /// Smallest change in Progress, on the 0 to 1 scale, that is passed on to the view; a step
        /// of 0.005 is dropped, which limits PropertyChanged traffic from frequent reports.
        /// </summary>
        private const double EPSILON = 0.01;

        private readonly WebServiceDataManager dataManager;

        /// <summary>
        /// Full unfiltered project list from the last download; it stays null until a download
        /// succeeds, and while it is null Search does nothing.
        /// </summary>
        private List<Project> originalProjects;
        private Project selectedProject;
        private string searchText;
        private bool isBusy;
        private double progress;
        private string progressText;
        private bool progressVisible;

        public event EventHandler ProjectLoaded;

        // Constructors

        public DownloadViewModel()
        {
            dataManager = new WebServiceDataManager();
            dataManager.ProgressStart += (object sender, EventArgs args) =>
            {
                // Progress is reset before the bar is shown, so it does not appear with the
                // previous run's value.
                Progress = 0;
                ProgressVisible = true;
            };
            dataManager.ProgressEnd += (object sender, EventArgs args) =>
            {
                ProgressVisible = false;
            };
            dataManager.Progress += (object sender, ProgressEventArgs args) =>
            {
                // The service reports percent from 0 to 100 and the bar expects 0 to 1; 50 becomes
                // 0.5.
                Progress = args.Progress / 100;
                ProgressText = args.Message;
            };
            dataManager.Message += (object sender, MessageEventArgs args) =>
            {
                this.DisplayError(args.Message);
            };

            OKCommand = new Command(
                execute: _ => OKCommandExecute(),
                canExecute: _ => OKCommandCanExecute);
            CancelCommand = new Command(
                execute: _ => CancelCommandExecute(),
                canExecute: _ => CancelCommandCanExecute);
            RefreshCommand = new Command(
                execute: _ => RefreshCommandExecute(),
                canExecute: _ => RefreshCommandCanExecute);

            // The list is fetched as soon as the view model exists; RefreshProjects is async void,
            // so the constructor returns before the download ends.
            RefreshProjects();
        }

        /// <summary>
        /// Clears the list and selection and sets IsBusy before any network call, so the commands
        /// are disabled during the check. A null version means the service could not be reached. A
        /// version below Globals.MinimumWebAPI asks the user whether to continue, and only a yes
        /// downloads.
        /// </summary>
        public async void RefreshProjects()
        {
            IsBusy = true;
            Projects = null;
            SelectedProject = null;

            var version = await Task.Run(() => dataManager.GetAPIVersion());
            if (version == null)
            {
                this.DisplayError(Localize.GetString("CannotConnect"));
                IsBusy = false;
            }
            else if (version < Globals.MinimumWebAPI)
            {
                // IsBusy stays true while the question is open, so Refresh and Cancel stay
                // disabled until the user answers.
                this.DisplayQuestion(Localize.GetString("APIVersionDifferentQuestion", version, Globals.MinimumWebAPI),
                    async (r) =>
                {
                    if (r)
                        await DownloadProjects();
                    else
                        IsBusy = false;
                });
            }
            else
            {
                await DownloadProjects();
            }
        }

        private async Task DownloadProjects()
        {
            try
            {
                // Projects is assigned on the worker thread, but its change is announced only
                // after the await, below.
                await Task.Run(() => Projects = dataManager.GetProjects());

                // A null result is treated as an empty list, so the copy and Search below have a
                // list to work on.
                if (Projects == null)
                    Projects = new List<Project>();
                // A separate copy is kept because Search replaces Projects with filtered lists and
                // needs the full list to filter from.
                originalProjects = new List<Project>(Projects);
                OnPropertyChanged("Projects");

                // Clearing the search runs Search if text was set, rebuilding Projects from the
                // new full list; if the text was already null the setter does nothing, and
                // Projects already holds the full list.
                SearchText = null;
            }
            catch (Exception e)
            {
                // A failure is reported through MessagingCenter under MessageKey, with the
                // exception text appended to the connection message.
                MessagingCenter.Send(this, MessageKey, new DisplayAlertArgs(Localize.GetString("Error"), Localize.GetString("CannotConnect") + " " + e.Message, null, Localize.GetString("OK")));
            }
            finally
            {
                IsBusy = false;
            }
        }

        // Properties

        public List<Project> Projects { get; private set; }

        public Project SelectedProject
        {
            get { return selectedProject; }
            set
            {
                if (selectedProject != value)
                {
                    selectedProject = value;
                    OnPropertyChanged("SelectedProject");
                    // OK depends on a selection, so its enabled state is rechecked.
                    OKCommand.ChangeCanExecute();
                }
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            // Only this view model's own work toggles busy, and each change re-evaluates all three
            // commands.
            private set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    OnPropertyChanged("IsBusy");
                    OKCommand.ChangeCanExecute();
                    CancelCommand.ChangeCanExecute();
                    RefreshCommand.ChangeCanExecute();
                }
            }
        }

        public string SearchText
        {
            get { return searchText; }
            set
            {
                if (searchText != value)
                {
                    searchText = value;
                    OnPropertyChanged("SearchText");
                    Search();
                }
            }
        }

        public bool ProgressVisible
        {
            get { return progressVisible; }
            private set
            {
                if (progressVisible != value)
                {
                    progressVisible = value;
                    OnPropertyChanged("ProgressVisible");
                }
            }
        }

        public double Progress
        {
            get { return progress; }
            private set
            {
                // Compared with a tolerance rather than equality: from 0.50, a new value of 0.505
                // is ignored and 0.52 is published.
                if (Math.Abs(progress - value) > EPSILON)
                {
                    progress = value;
                    OnPropertyChanged("Progress");
                }
            }
        }

        public string ProgressText
        {
            get { return progressText; }
            private set
            {
                if (progressText != value)
                {
                    progressText = value;
                    OnPropertyChanged("ProgressText");
                }
            }
        }

        // Commands

        public Command OKCommand { get; }

        private async void OKCommandExecute()
        {
            // The data and project that are current now are kept, so Cancel and a failed load can
            // put them back.
            var previousData = Globals.Instance.Data;
            var previousProjectID = Globals.Instance.Settings.CurrentProjectID;
            void Restore()
            {
                Globals.Instance.Data = previousData;
                Globals.Instance.Settings.CurrentProjectID = previousProjectID;
                SettingsManager.SaveSettings(Globals.Instance.Settings);
            }

            // Basic data is loaded off the UI thread, OK and Cancel waiting meanwhile, and
            // published globally before module selection, so that page can read it.
            IsBusy = true;
            Data data;
            try
            {
                // OKCommandCanExecute requires a selected project, so selectedProject is set when
                // OK starts.
                data = await Task.Run(() => dataManager.LoadBasicData(selectedProject.ID));
            }
            catch (Exception ex)
            {
                // On failure the earlier state is restored before the error is shown, and the
                // return skips module selection; finally still clears IsBusy.
                Restore();
                MessagingCenter.Send(this, MessageKey, new DisplayAlertArgs(Localize.GetString("Error"), ex.Message, null, Localize.GetString("OK")));
                return;
            }
            finally
            {
                IsBusy = false;
            }
            Globals.Instance.Data = data;

            // The module page's choices, which sets of reports, deficiencies, photos, QC lists and
            // drawings to fetch and their limiting flags, are read from vm when its OK fires.
            var vm = new DownloadModulesViewModel();
            vm.OKSelected += async (sender, e) =>
            {
                // The module page is popped first; IsBusy then disables this page's commands for
                // the full download.
                Navigation.Pop();
                IsBusy = true;

                try
                {
                    // A true result raises ProjectLoaded; a false one restores the earlier state
                    // without an alert here.
                    var result = await Task.Run(() => dataManager.LoadProjectData(selectedProject.ID, vm.DailyReports, vm.RecentDailyReportsOnly,
                        vm.Deficiencies, vm.OpenDeficienciesOnly, vm.Photos, vm.RequiredPhotosOnly, vm.QCLists, vm.OpenQCListsOnly,
                        vm.Drawings, vm.SelectedDrawingKindID));

                    if (result)
                    {
                        ProjectLoaded?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        // On a failed load the data and project from before are put back, so no
                        // half-loaded project stays in Globals.
                        Restore();
                    }
                }
                catch (Exception ex)
                {
                    Restore();
                    MessagingCenter.Send(this, MessageKey, new DisplayAlertArgs(Localize.GetString("Error"), ex.Message, null, Localize.GetString("OK")));
                }
                finally
                {
                    IsBusy = false;
                }
            };

            // Backing out of module selection also puts back the data and project from before
            // basic data was loaded.
            vm.CancelSelected += (sender, e) =>
            {
                Navigation.Pop();
                Restore();
            };

            // The page is created by ViewFactory and explicitly bound to vm before it is pushed.
            var page = ViewFactory.CreatePage(vm);
            page.BindingContext = vm;

            Navigation.Push(page);
        }

        private bool OKCommandCanExecute => !IsBusy && SelectedProject != null;

        public Command CancelCommand { get; }

        private void CancelCommandExecute()
        {
            Navigation.Pop();
        }

        private bool CancelCommandCanExecute => !IsBusy;

        public Command RefreshCommand { get; }

        private void RefreshCommandExecute()
        {
            RefreshProjects();
        }

        private bool RefreshCommandCanExecute => !IsBusy;

        // Methods

        private void Search()
        {
            // There is nothing to filter before the first successful download.
            if (originalProjects == null)
                return;

            // Blank or whitespace text shows a fresh copy of the full list.
            if (string.IsNullOrWhiteSpace(searchText))
            {
                Projects = new List<Project>(originalProjects);
            }
            else
            {
                var search = "";

                if (!String.IsNullOrWhiteSpace(searchText))
                    search = searchText.ToLower();

                // Case-insensitive substring match on Name through ToLower; projects without a
                // name never match. For example, "bri" matches "Main Bridge".
                Projects = originalProjects.Where(x => x.Name != null && x.Name.ToLower().Contains(search)).ToList();
            }

            // Projects is a plain List that is replaced wholesale, so the view learns of it only
            // through this notification.
            OnPropertyChanged("Projects");
        }
    }
}
