/*
 * Shows the project's drawings from the global data and filters them by description text, drawing
 * type and drawing kind. The constructor copies the drawings once into _allDrawings and builds the
 * type and kind picker lists from their distinct values. Each change to the search text or either
 * selection reruns Search, which refills the bound Drawings collection from that copy. ShowDrawing
 * opens the selected drawing's file under the settings file path with the platform tools, or
 * reports it as not found.
 */
using CMSMobile.Helpers.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Text;
using Xamarin.Forms;
using CMSMobile.Helpers.Tools;

namespace CMSMobile
{
    public class DrawingsViewModel : ProjectViewModelBase
    {
        private readonly Data data;

        /// <summary>
        /// Unfiltered copy taken at construction; filtering never changes it, so clearing every
        /// filter restores the full list.
        /// </summary>
        private readonly List<Drawing> _allDrawings;
        private Drawing _selectedDrawing;
        private string _searchText;
        private PickerItemBase _selectedDrawingKind;
        private PickerItemBase _selectedDrawingType;

        public ObservableCollection<Drawing> Drawings { get; } = new ObservableCollection<Drawing>();

        public DrawingsViewModel()
        {
            data = Globals.Instance.Data;

            // Missing drawings data gives an empty list rather than null.
            _allDrawings = data.Drawings == null ? new List<Drawing>() : new List<Drawing>(data.Drawings);
            Drawings.AddRange(_allDrawings);

            var usedItems = new List<string>();

            // Each picker starts with an EmptyPickerItem, then one PickerItem per distinct
            // non-null value in first-seen order; types A, B, A, null give Empty, A, B.
            DrawingTypes = new List<PickerItemBase>() { new EmptyPickerItem() };
            foreach(var drawing in _allDrawings)
            {
                if (drawing.DrawingType != null && !usedItems.Contains(drawing.DrawingType))
                {
                    DrawingTypes.Add(new PickerItem<string>(drawing.DrawingType));
                    usedItems.Add(drawing.DrawingType);
                }
            }

            // usedItems is reset so that kinds are deduplicated separately from types.
            usedItems = new List<string>();

            DrawingKinds = new List<PickerItemBase>() { new EmptyPickerItem() };
            foreach (var drawing in _allDrawings)
            {
                if (drawing.DrawingKind != null && !usedItems.Contains(drawing.DrawingKind))
                {
                    DrawingKinds.Add(new PickerItem<string>(drawing.DrawingKind));
                    usedItems.Add(drawing.DrawingKind);
                }
            }

            OKCommand = new Command(
                execute: _ => OKCommandExecute());
            ShowDrawingCommand = new Command(
                execute: _ => ShowDrawingCommandExecute(),
                canExecute: _ => ShowDrawingCommandCanExecute);
        }

        // Properties

        public Drawing SelectedDrawing
        {
            get { return _selectedDrawing; }
            set
            {
                if (_selectedDrawing != value)
                {
                    _selectedDrawing = value;
                    OnPropertyChanged("SelectedDrawing");
                    ShowDrawingCommand.ChangeCanExecute();
                }
            }
        }

        public string SearchText
        {
            get { return _searchText; }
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

        public List<PickerItemBase> DrawingTypes { get; }
        public PickerItemBase SelectedDrawingType
        {
            get { return _selectedDrawingType; }
            set
            {
                if (_selectedDrawingType != value)
                {
                    _selectedDrawingType = value;
                    OnPropertyChanged("SelectedDrawingType");

                    Search();
                }
            }
        }
        public int DrawingTypeIndex
        {
            // IndexOf gives -1 when nothing is selected.
            get { return DrawingTypes.IndexOf(SelectedDrawingType); }
            // A negative index, as a picker reports for no selection, clears the filter; an index
            // past the end of the list throws.
            set { SelectedDrawingType = value < 0 ? null : DrawingTypes[value]; }
        }
        public List<PickerItemBase> DrawingKinds { get; }
        public PickerItemBase SelectedDrawingKind
        {
            get { return _selectedDrawingKind; }
            set
            {
                if (_selectedDrawingKind != value)
                {
                    _selectedDrawingKind = value;
                    OnPropertyChanged("SelectedDrawingKind");

                    Search();
                }
            }
        }
        public int DrawingKindIndex
        {
            get { return DrawingKinds.IndexOf(SelectedDrawingKind); }
            set { SelectedDrawingKind = value < 0 ? null : DrawingKinds[value]; }
        }

        // Commands

        public Command OKCommand { get; }

        private void OKCommandExecute()
        {
            Navigation.Pop();
        }

        public Command ShowDrawingCommand { get; }

        private void ShowDrawingCommandExecute()
        {
            // The path is a plain concatenation of Settings.FilePath and FileName.
            var path = Settings.FilePath + _selectedDrawing.FileName;
            // A blank FileName or a missing file shows FileNotFound instead of opening anything.
            if (String.IsNullOrWhiteSpace(_selectedDrawing.FileName) || !Globals.Instance.Tools.FileExists(path))
                this.DisplayError(Localize.GetString("FileNotFound"));
            else
                Globals.Instance.Tools.OpenExternalFile(path);
        }

        private bool ShowDrawingCommandCanExecute
        {
            get { return SelectedDrawing != null; }
        }

        // Methods

        private void Search()
        {
            // The collection is emptied and refilled in place, so the bound list keeps the same
            // instance.
            Drawings.Clear();

            // With no text and neither picker set, every drawing is shown without filtering.
            if (String.IsNullOrWhiteSpace(_searchText) && SelectedDrawingType == null && SelectedDrawingKind == null)
                Drawings.AddRange(_allDrawings);
            else
            {
                Drawings.AddRange(_allDrawings.Where(FilterDelegate));
            }
        }

        /// <summary>
        /// A drawing passes only if it meets every active filter: its description contains the
        /// text, ignoring case, and its kind and type equal the selected values.
        /// </summary>
        private bool FilterDelegate(Drawing item)
        {
            if (!String.IsNullOrWhiteSpace(_searchText))
            {
                var search = _searchText.ToLower();

                // A drawing with no description is excluded whenever search text is set.
                if (String.IsNullOrWhiteSpace(item.Description) || !item.Description.ToLower().Contains(search))
                    return false;
            }

            // Only a PickerItem<string> filters; the EmptyPickerItem at index 0 fails the type
            // test, so choosing it shows all kinds.
            if (SelectedDrawingKind is PickerItem<string> kind && item.DrawingKind != kind.Item)
                return false;

            if (SelectedDrawingType is PickerItem<string> type && item.DrawingType != type.Item)
                return false;

            return true;
        }
    }
}
