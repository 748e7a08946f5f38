/*
 * Photo list screen for the loaded project. The constructor takes the non-deleted photos from the
 * global Data, newest first, into _allPhotos, the full list, and copies them into Photos, the
 * shown list. Changing SearchText, SelectedEmployee or SelectedWBSItem runs Search, which rebuilds
 * Photos from _allPhotos through FilterDelegate. Adding and removing photos update Data and both
 * lists so they stay in step.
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
    public class PhotosViewModel : ProjectViewModelBase
    {
        #region Fields

        private readonly Data data;

        /// <summary>
        /// Holds every non-deleted photo regardless of filters; Search rebuilds Photos from it, so
        /// a photo missing here is never shown.
        /// </summary>
        private readonly List<Photo> _allPhotos;

        private Photo _selectedPhoto;

        private string _searchText;

        private PickerItemBase _selectedEmployee;
        private PickerItemBase _selectedWBSItem;

        #endregion

        #region Constructor

        public PhotosViewModel()
            : base()
        {
            // Get data

            data = Globals.Instance.Data;

            // A null Photos collection gives an empty list; deleted photos are dropped here and
            // cannot return through filtering.
            _allPhotos = data.Photos == null
            ? new List<Photo>()
            : data.Photos.Where(x => x.ObjectState != ObjectState.Deleted).OrderByDescending(x => x.PhotoTaken).ToList();
            
            Photos = new ObservableCollection<Photo>(_allPhotos);

            // Each picker starts with an EmptyPickerItem, which FilterDelegate treats like no
            // selection, so choosing it turns that filter off.
            Employees = new List<PickerItemBase> { new EmptyPickerItem(null) };
            foreach (var item in data.Employees)
            {
                Employees.Add(new PickerItem<Employee>(item));
            }

            WBSItems = new List<PickerItemBase> { new EmptyPickerItem(null) };
            // Deleted WBS items are left out of the picker, as deleted photos are left out of the
            // list.
            foreach (var item in data.GetAllWBSItems().Where(x => x.ObjectState != ObjectState.Deleted))
            {
                WBSItems.Add(new PickerItem<WBSItem>(item));
            }

            // Create commands

            OKCommand = new Command(
                execute: (param) => OKCommandExecute());
            AddPhotoCommand = new Command(
                execute: (param) => AddPhotoCommandExecute());
            EditPhotoCommand = new Command(
                execute: (param) => EditPhotoCommandExecute(),
                canExecute: (param) => EditPhotoCommandCanExecute);
            RemovePhotoCommand = new Command(
                execute: (param) => RemovePhotoCommandExecute(),
                canExecute: (param) => RemovePhotoCommandCanExecute);
        }

        #endregion

        #region Properties

        public ObservableCollection<Photo> Photos { get; }

        /// <summary>
        /// A new selection updates whether edit and remove are enabled and scrolls the list to the
        /// selected item.
        /// </summary>
        public Photo SelectedPhoto
        {
            get
            {
                return _selectedPhoto;
            }
            set
            {
                if (_selectedPhoto != value)
                {
                    _selectedPhoto = value;
                    OnPropertyChanged(nameof(SelectedPhoto));
                    EditPhotoCommand.ChangeCanExecute();
                    RemovePhotoCommand.ChangeCanExecute();
                    this.ScrollToItem(_selectedPhoto);
                }
            }
        }

        public List<PickerItemBase> Employees { get; }

        public PickerItemBase SelectedEmployee
        {
            get
            {
                return _selectedEmployee;
            }
            set
            {
                if (_selectedEmployee != value)
                {
                    _selectedEmployee = value;
                    OnPropertyChanged(nameof(SelectedEmployee));
                    Search();
                }
            }
        }
        
        public List<PickerItemBase> WBSItems { get; }

        public PickerItemBase SelectedWBSItem
        {
            get
            {
                return _selectedWBSItem;
            }
            set
            {
                if (_selectedWBSItem != value)
                {
                    _selectedWBSItem = value;
                    OnPropertyChanged(nameof(SelectedWBSItem));
                    Search();
                }
            }
        }

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    OnPropertyChanged(nameof(SearchText));
                    Search();
                }
            }
        }

        #endregion

        #region Commands

        // OK

        public Command OKCommand { get; }

        private void OKCommandExecute()
        {
            Navigation.Pop();
        }

        // Add

        public Command AddPhotoCommand { get; }

        private void AddPhotoCommandExecute()
        {
            Globals.Instance.Tools.GetPhoto((fileName) =>
            {
                var photo = data.AddPhotoFromFile(fileName, SelectedPhoto);
                _allPhotos.Add(photo);
                // A new photo that does not match the active filters is kept in the full list but
                // not shown or selected; one that does takes its place in the newest-first order
                // that Search gives.
                if (FilterDelegate(photo))
                {
                    // The index is the number of shown photos taken at or after the new one. With
                    // shown times 10:00, 9:00 and 8:00 and a new 9:00 photo, the count is 2, so it
                    // lands after the existing 9:00 and before 8:00.
                    Photos.Insert(Photos.Count(x => x.PhotoTaken >= photo.PhotoTaken), photo);
                    SelectedPhoto = photo;
                }
                // The callback hands the new photo's ID back to GetPhoto.
                return photo.ID;
            });
        }

        // Edit

        public Command EditPhotoCommand { get; }

        private void EditPhotoCommandExecute()
        {
            var viewModel = new PhotoViewModel(_selectedPhoto);
            var page = ViewFactory.CreatePage(viewModel);
            Navigation.Push(page);
        }

        private bool EditPhotoCommandCanExecute
        {
            get
            {
                return _selectedPhoto != null;
            }
        }

        // Remove

        public Command RemovePhotoCommand { get; }

        private void RemovePhotoCommandExecute()
        {
            DisplayQuestion(Localize.GetString("RemovePhotoQuestion"), (r) =>
            {
                if (r)
                {
                    // Removes the photo from Data by ID and from both lists while _selectedPhoto
                    // still refers to it; clearing the selection comes last because it sets
                    // _selectedPhoto to null.
                    data.DeletePhoto(_selectedPhoto.ID);
                    Photos.Remove(_selectedPhoto);
                    _allPhotos.Remove(_selectedPhoto);
                    OnPropertyChanged(nameof(Photos));
                    SelectedPhoto = null;
                }
            });
        }

        private bool RemovePhotoCommandCanExecute
        {
            get
            {
                return _selectedPhoto != null;
            }
        }

        #endregion

        #region Methods

        private void Search()
        {
            // Clearing and refilling keeps the same ObservableCollection instance that the view is
            // bound to.
            Photos.Clear();
            Photos.AddRange(_allPhotos.Where(FilterDelegate).OrderByDescending(x => x.PhotoTaken));

            // A selection that the filters now hide is cleared; with no selection, Contains(null)
            // is false and setting null again changes nothing.
            if (!Photos.Contains(_selectedPhoto))
            {
                SelectedPhoto = null;
            }
        }

        /// <summary>
        /// A photo is shown only if it passes every active filter. The search text must be a
        /// case-insensitive substring of Description, so "roof" matches "North Roof drain", and a
        /// photo without a description fails whenever text is entered. The employee and WBS filters
        /// compare PhotoTakenBy and WBSItem with the picked item, and a null or EmptyPickerItem
        /// choice skips that test.
        /// </summary>
        private bool FilterDelegate(Photo item)
        {
            if (!string.IsNullOrWhiteSpace(_searchText))
            {
                var text = _searchText.ToLower();
                if (string.IsNullOrWhiteSpace(item.Description) ||
                    !item.Description.ToLower().Contains(text))
                {
                    return false;
                }
            }

            if (SelectedEmployee != null && !(SelectedEmployee is EmptyPickerItem))
            {
                var employeeEntry = SelectedEmployee as PickerItem<Employee>;
                if (item.PhotoTakenBy != employeeEntry.Item)
                {
                    return false;
                }
            }

            if (SelectedWBSItem != null && !(SelectedWBSItem is EmptyPickerItem))
            {
                var wbsItemEntry = SelectedWBSItem as PickerItem<WBSItem>;
                if (item.WBSItem != wbsItemEntry.Item)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
