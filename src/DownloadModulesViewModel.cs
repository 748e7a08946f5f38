/*
 * Collects which data modules to download and their sub-options, and keeps these choices in
 * Xamarin.Essentials Preferences. The constructor first fills DrawingKinds, led by an "All" entry.
 * LoadDefaults must run after that, because it looks up the saved drawing kind there by name.
 * Turning a module off clears its sub-option. OK saves the current choices and then raises
 * OKSelected. Cancel raises CancelSelected without saving. Listeners read the properties, such as
 * SelectedDrawingKindID, to know what to fetch.
 */
using CMSMobile.Helpers.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CMSMobile
{
    public class DownloadModulesViewModel : ViewModelBase
    {
        #region Private Fields

        private readonly Data data;

        /// <summary>
        /// These true initial values are overwritten in the constructor by LoadDefaults, whose
        /// fallback is false, so with nothing saved every module starts unchecked.
        /// </summary>
        private bool dailyReports = true;
        private bool recentDailyReportsOnly;

        private bool deficiencies = true;
        private bool openDeficienciesOnly;

        private bool photos = true;
        private bool requiredPhotosOnly;

        private bool qcLists = true;
        private bool openQCListsOnly;

        private bool drawings = true;
        /// <summary>
        /// Stays null only if the saved name matches no entry at construction.
        /// </summary>
        private PickerItemBase selectedDrawingKind;

        #endregion

        #region Constructors

        public DownloadModulesViewModel()
        {
            data = Globals.Instance.Data;

            // The EmptyPickerItem labelled "All" means no drawing kind filter;
            // SelectedDrawingKindID maps it to null.
            DrawingKinds = new List<PickerItemBase>() { new EmptyPickerItem(Localize.GetString("All")) };
            data.DrawingKinds.ForEach(x => DrawingKinds.Add(new PickerItem<DrawingKind>(x)));

            LoadDefaults();

            OKCommand = new Command(param => OKCommandExecute());
            CancelCommand = new Command(param => CancelCommandExecute());
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Turning this off clears RecentDailyReportsOnly through its property so the UI is
        /// notified. Turning it on leaves the sub-option false until the user sets it. The other
        /// module flags follow the same pattern.
        /// </summary>
        public bool DailyReports
        {
            get { return dailyReports; }
            set
            {
                if (dailyReports != value)
                {
                    dailyReports = value;
                    OnPropertyChanged(nameof(DailyReports));

                    // Deselect daily report sub options
                    if (!dailyReports)
                        RecentDailyReportsOnly = false;
                }
            }
        }

        public bool RecentDailyReportsOnly
        {
            get { return recentDailyReportsOnly; }
            set
            {
                if (recentDailyReportsOnly != value)
                {
                    recentDailyReportsOnly = value;
                    OnPropertyChanged(nameof(RecentDailyReportsOnly));
                }
            }
        }

        public bool Deficiencies
        {
            get { return deficiencies; }
            set
            {
                if (deficiencies != value)
                {
                    deficiencies = value;
                    OnPropertyChanged(nameof(Deficiencies));

                    // Deselect deficiency sub options
                    if (!deficiencies)
                        OpenDeficienciesOnly = false;
                }
            }
        }

        public bool OpenDeficienciesOnly
        {
            get { return openDeficienciesOnly; }
            set
            {
                if (openDeficienciesOnly != value)
                {
                    openDeficienciesOnly = value;
                    OnPropertyChanged(nameof(OpenDeficienciesOnly));
                }
            }
        }

        public bool Photos
        {
            get { return photos; }
            set
            {
                if (photos != value)
                {
                    photos = value;
                    OnPropertyChanged(nameof(Photos));

                    // Deselect photo sub options
                    if (!photos)
                        RequiredPhotosOnly = false;
                }
            }
        }

        public bool RequiredPhotosOnly
        {
            get { return requiredPhotosOnly; }
            set
            {
                if (requiredPhotosOnly != value)
                {
                    requiredPhotosOnly = value;
                    OnPropertyChanged(nameof(RequiredPhotosOnly));
                }
            }
        }

        public bool QCLists
        {
            get { return qcLists; }
            set
            {
                if (qcLists != value)
                {
                    qcLists = value;
                    OnPropertyChanged(nameof(QCLists));

                    // Deselect QCList sub options
                    if (!qcLists)
                        OpenQCListsOnly = false;
                }
            }
        }

        public bool OpenQCListsOnly
        {
            get { return openQCListsOnly; }
            set
            {
                if (openQCListsOnly != value)
                {
                    openQCListsOnly = value;
                    OnPropertyChanged(nameof(OpenQCListsOnly));
                }
            }
        }

        /// <summary>
        /// Turning drawings off resets the kind to the first entry, the "All" item, rather than to
        /// null.
        /// </summary>
        public bool Drawings
        {
            get { return drawings; }
            set
            {
                if (drawings != value)
                {
                    drawings = value;
                    OnPropertyChanged(nameof(Drawings));

                    // Deselect drawing sub options
                    if (!drawings)
                        SelectedDrawingKind = DrawingKinds.First();
                }
            }
        }

        public List<PickerItemBase> DrawingKinds { get; }

        public PickerItemBase SelectedDrawingKind
        {
            get { return selectedDrawingKind; }
            set
            {
                if (selectedDrawingKind != value)
                {
                    selectedDrawingKind = value;
                    OnPropertyChanged(nameof(SelectedDrawingKind));
                }
            }
        }

        /// <summary>
        /// The "All" EmptyPickerItem fails the cast and gives null, as does a null selection. A
        /// PickerItem&lt;DrawingKind&gt; gives its kind's ID.
        /// </summary>
        public int? SelectedDrawingKindID => (SelectedDrawingKind as PickerItem<DrawingKind>)?.Item.ID;

        public Command OKCommand { get; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Saving happens before the event, so the next instance of this view model loads the
        /// values just confirmed.
        /// </summary>
        private void OKCommandExecute()
        {
            SaveDefaults();
            OKSelected?.Invoke(this, EventArgs.Empty);
        }

        public Command CancelCommand { get; }

        /// <summary>
        /// Nothing is saved here, so the stored choices keep their previous values.
        /// </summary>
        private void CancelCommandExecute()
        {
            CancelSelected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes the backing fields directly, so no change notifications fire and the setters'
        /// sub-option clearing does not run. Each saved value is restored exactly as stored.
        /// </summary>
        private void LoadDefaults()
        {
            dailyReports = Preferences.Get("LoadDailyReports", false);
            recentDailyReportsOnly = Preferences.Get("LoadRecentDailyReportsOnly", false);
            deficiencies = Preferences.Get("LoadDeficiencies", false);
            openDeficienciesOnly = Preferences.Get("LoadOpenDeficienciesOnly", false);
            photos = Preferences.Get("LoadPhotos", false);
            requiredPhotosOnly = Preferences.Get("LoadRequiredPhotosOnly", false);
            qcLists = Preferences.Get("LoadQCLists", false);
            openQCListsOnly = Preferences.Get("LoadOpenQCListsOnly", false);
            drawings = Preferences.Get("LoadDrawings", false);
            // The fallback is the first entry's name, the localized "All", so with nothing saved
            // the "All" entry is selected. The match is by display name, so a saved kind no longer
            // in Data finds nothing and the selection stays as it was.
            string drawingKindName = Preferences.Get("LoadSelectedDrawingKind", DrawingKinds.FirstOrDefault()?.Name ?? "");
            PickerItemBase drawingKind = DrawingKinds.FirstOrDefault(x => x.Name == drawingKindName);
            if (drawingKind != null)
                selectedDrawingKind = drawingKind;
        }

        private void SaveDefaults()
        {
            Preferences.Set("LoadDailyReports", DailyReports);
            Preferences.Set("LoadRecentDailyReportsOnly", RecentDailyReportsOnly);
            Preferences.Set("LoadDeficiencies", Deficiencies);
            Preferences.Set("LoadOpenDeficienciesOnly", OpenDeficienciesOnly);
            Preferences.Set("LoadPhotos", Photos);
            Preferences.Set("LoadRequiredPhotosOnly", RequiredPhotosOnly);
            Preferences.Set("LoadQCLists", QCLists);
            Preferences.Set("LoadOpenQCListsOnly", OpenQCListsOnly);
            Preferences.Set("LoadDrawings", Drawings);
            // Saves the entry's name, not its ID, because LoadDefaults matches on Name. A null
            // selection is saved as an empty string.
            Preferences.Set("LoadSelectedDrawingKind", SelectedDrawingKind?.Name ?? "");
        }

        #endregion

        #region Events

        public event EventHandler OKSelected;
        public event EventHandler CancelSelected;

        #endregion
    }
}
