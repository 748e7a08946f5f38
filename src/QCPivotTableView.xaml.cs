/*
 * Shows QC items as a pivot grid. Each row is a (WBSItem, location) tuple from Locations, each
 * column is a check name from Checks, and each cell holds a QCItem with an OK switch and a
 * comments editor. Once the binding context is a QCPivotTableViewModel, the page builds the header
 * grids and MainGrid from those collections, then follows the view model's add, delete and
 * property-change events to keep them in step. Header scroll views are kept aligned with the main
 * one. Single taps set one selection on the view model and clear the other two, and double taps
 * run its edit commands.
 */
using CMSMobile.Helpers.Controls;
using CMSMobile.Helpers.Tools;
using System;
using System.Linq;
using Xamarin.Forms;

namespace CMSMobile
{
    public partial class QCPivotTableView : ContentPage
    {
        /// <summary>
        /// If InitializeComponent throws, the exception message goes to an alert instead of
        /// propagating, and the grids named in XAML may then be missing.
        /// </summary>
        public QCPivotTableView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                DisplayAlert(Localize.GetString("Error"), ex.Message, Localize.GetString("OK"));
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Only a QCPivotTableViewModel context wires up the page, and a null or other context
            // leaves the grids untouched. InitializeVM adds handlers each time it runs, so
            // assigning a view model again adds another set.
            if (BindingContext is QCPivotTableViewModel viewModel)
            {
                InitializeVM(viewModel);
            }
        }

        protected override void OnAppearing()
        {
            // The Subscribe and Unsubscribe calls for the same view model type are paired across
            // OnAppearing and OnDisappearing.
            this.Subscribe<QCPivotTableViewModel>();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            this.Unsubscribe<QCPivotTableViewModel>();
            base.OnDisappearing();
        }

        private void InitializeVM(QCPivotTableViewModel viewModel)
        {
            // The grid is first built from the current collections, and only later changes come
            // through the events below.
            LayOut(viewModel);

            viewModel.ColumnAdded += (sender, args) =>
            {
                // The header always goes into a new last column, so it lines up with Checks only
                // when the new check is the last entry; the same holds for rows and Locations.
                AddColumnHeader(args.Item);
            };

            viewModel.RowAdded += (sender, args) =>
            {
                AddRowHeader(args.Item);
            };

            viewModel.ItemAdded += (sender, args) =>
            {
                AddItem(args.Item);
            };

            // Cells are placed by their index in Locations and Checks, so a removed column or row
            // lays the whole grid out again.
            viewModel.ColumnDeleted += (sender, args) =>
            {
                LayOut(viewModel);
            };

            viewModel.RowDeleted += (sender, args) =>
            {
                LayOut(viewModel);
            };

            viewModel.ItemDeleted += (sender, args) =>
            {
                // Only the one cell is removed, and the others keep their row and column, so its
                // slot is left empty.
                RemoveItem(args.Item);
            };

            viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Clears children and definitions from all three grids and rebuilds them. Each row header
        /// adds a 100-unit row to both RowHeaderGrid and MainGrid, and each column header adds a
        /// 100-unit column to both, so MainGrid's definitions match the headers index for index.
        /// For example, 3 locations and 2 checks give 3 rows, 2 columns and 6 cells.
        /// </summary>
        private void LayOut(QCPivotTableViewModel viewModel)
        {
            RowHeaderGrid.Children.Clear();
            ColumnHeaderGrid.Children.Clear();
            MainGrid.Children.Clear();
            RowHeaderGrid.RowDefinitions.Clear();
            ColumnHeaderGrid.ColumnDefinitions.Clear();
            MainGrid.RowDefinitions.Clear();
            MainGrid.ColumnDefinitions.Clear();

            for (var i = 0; i < viewModel.Locations.Count; i++)
                AddRowHeader(viewModel.Locations[i]);

            for (var i = 0; i < viewModel.Checks.Count; i++)
                AddColumnHeader(viewModel.Checks[i]);

            // Cells come last, so every row and column definition they refer to already exists.
            for (var i = 0; i < viewModel.Locations.Count; i++)
                for (var j = 0; j < viewModel.Checks.Count; j++)
                    AddItem(viewModel.GetItem(i, j), i, j);
        }

        private void ScrollViewer_Scrolled(object sender, ScrolledEventArgs e)
        {
            // An event whose X and Y offsets are both under 0.001 is ignored.
            if (e.ScrollX < 0.001 && e.ScrollY < 0.001)
                return;

            var scrollView = sender as ScrollView;
            // The main viewer drives each header on that header's single axis. A header scroller
            // moves the main viewer only along its own axis and keeps the main viewer's current
            // offset on the other.
            if (scrollView == MainScrollViewer)
            {
                ColumnHeaderScrollViewer.ScrollToAsync(e.ScrollX, 0, true);
                RowHeaderScrollViewer.ScrollToAsync(0, e.ScrollY, true);
            }
            else if (scrollView == ColumnHeaderScrollViewer)
            {
                MainScrollViewer.ScrollToAsync(e.ScrollX, MainScrollViewer.ScrollY, true);
            }
            else if (scrollView == RowHeaderScrollViewer)
            {
                MainScrollViewer.ScrollToAsync(MainScrollViewer.ScrollX, e.ScrollY, true);
            }
        }

        /// <summary>
        /// Each selection branch recolours every cell. A matching cell turns blue and all others
        /// turn white, so only the kind of selection that changed last is shown. An edited row or
        /// column lays the grid out again.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(QCPivotTableViewModel.Locations) || e.PropertyName == nameof(QCPivotTableViewModel.Checks))
            {
                // Replacing a whole collection rebuilds the grid, the same as a deleted row or
                // column.
                LayOut(BindingContext as QCPivotTableViewModel);
            }
            else if (e.PropertyName == nameof(QCPivotTableViewModel.SelectedItem))
            {
                // The selected item is matched by reference against each cell's BindingContext,
                // and a null selection turns every cell white.
                foreach (var child in MainGrid.Children.OfType<MyContentView>())
                    child.BackgroundColor = (BindingContext as QCPivotTableViewModel).SelectedItem != null && child.BindingContext == (BindingContext as QCPivotTableViewModel).SelectedItem ? Color.Blue : Color.White;
            }
            else if (e.PropertyName == nameof(QCPivotTableViewModel.SelectedLocation))
            {
                // Here the cell's WBSItem is compared to the tuple's Item1 with ==, while
                // AddItem(QCItem) finds the row by WBSItem ID.
                foreach (var child in MainGrid.Children.OfType<MyContentView>())
                    child.BackgroundColor = (BindingContext as QCPivotTableViewModel).SelectedLocation != null && (child.BindingContext as QCItem).WBSItem == (BindingContext as QCPivotTableViewModel).SelectedLocation.Item1 && (child.BindingContext as QCItem).Location == (BindingContext as QCPivotTableViewModel).SelectedLocation.Item2 ? Color.Blue : Color.White;
            }
            else if (e.PropertyName == nameof(QCPivotTableViewModel.SelectedCheck))
            {
                // Check names are compared as strings, so every cell in the tapped column turns
                // blue.
                foreach (var child in MainGrid.Children.OfType<MyContentView>())
                    child.BackgroundColor = (BindingContext as QCPivotTableViewModel).SelectedCheck != null && (child.BindingContext as QCItem).Check == (BindingContext as QCPivotTableViewModel).SelectedCheck ? Color.Blue : Color.White;
            }
        }

        private void AddItem(QCItem qcItem)
        {
            // The column is the check's position in Checks, and IndexOf gives -1 for a check that
            // isn't there. For example, check "B" in ["A", "B"] gives column 1.
            var j = (BindingContext as QCPivotTableViewModel).Checks.IndexOf(qcItem.Check);
            // The row is the first tuple whose WBSItem ID and location string both match. First
            // throws InvalidOperationException when none does.
            var i = (BindingContext as QCPivotTableViewModel).Locations.IndexOf((BindingContext as QCPivotTableViewModel).Locations.First(x => x.Item1.ID == qcItem.WBSItem.ID && x.Item2 == qcItem.Location));

            AddItem(qcItem, i, j);
        }

        private void AddItem(QCItem qcItem, int i, int j)
        {
            var control = GetItemControl(qcItem);

            // The cell is added before its row and column are set. Its BindingContext is set again
            // here, though GetItemControl has already set it.
            MainGrid.Children.Add(control);
            Grid.SetRow(control, i);
            Grid.SetColumn(control, j);

            control.BindingContext = qcItem;
        }

        private void RemoveItem(QCItem item)
        {
            // Cells are found through Tag, which GetItemControl sets to their item. An item with
            // no cell leaves the grid unchanged.
            var control = MainGrid.Children.OfType<MyContentView>().FirstOrDefault(x => x.Tag == item);
            if (control != null)
                MainGrid.Children.Remove(control);
        }

        private MyContentView GetItemControl(QCItem item)
        {
            var contentView = new MyContentView { Tag = item };
            // The single tap passes the content view itself, so Item_Tap can read the cell's item
            // from it. The double tap has no parameter and uses EditItemCommand read from the
            // binding context when the cell is built.
            contentView.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(x => Item_Tap(x)),
                CommandParameter = contentView,
                NumberOfTapsRequired = 1
            });
            contentView.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = (BindingContext as QCPivotTableViewModel).EditItemCommand,
                NumberOfTapsRequired = 2
            });
            var okLabel = new Label()
            {
                Text = Localize.GetString("OK")
            };
            var checkOKSwitch = new Switch();
            var checkOKRow = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal
            };
            checkOKRow.Children.Add(okLabel);
            checkOKRow.Children.Add(checkOKSwitch);
            var editor = new Editor()
            {
                Margin = new Thickness(2, 0, 2, 2)
            };
            var cellLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Children =
                {
                    checkOKRow,
                    editor
                }
            };

            contentView.Content = cellLayout;
            contentView.BindingContext = item;

            // With the item as explicit Source, the switch and editor use their properties'
            // default two-way modes. Toggling or typing therefore writes CheckOK and Comments back
            // to the QCItem.
            checkOKSwitch.SetBinding(Switch.IsToggledProperty, new Binding(nameof(item.CheckOK))
            {
                Source = contentView.BindingContext
            });

            editor.SetBinding(Editor.TextProperty, new Binding(nameof(item.Comments))
            {
                Source = contentView.BindingContext
            });

            return contentView;
        }

        private void Item_Tap(object item)
        {
            // Location and check are cleared before the item is set, so each clear recolours the
            // cells white first and the item's blue is the last colouring applied.
            if (item is MyContentView control)
            {
                (BindingContext as QCPivotTableViewModel).SelectedLocation = null;
                (BindingContext as QCPivotTableViewModel).SelectedCheck = null;
                (BindingContext as QCPivotTableViewModel).SelectedItem = control.BindingContext as QCItem;
            }
        }

        /// <summary>
        /// A 100-unit column is added to both ColumnHeaderGrid and MainGrid, so header column k
        /// sits above cell column k. The header is placed at its new definition's index, the last
        /// column; with 2 columns already present it lands in column 2.
        /// </summary>
        private void AddColumnHeader(string check)
        {
            var control = GetColumnControl(check);
            var columnDefinition = new ColumnDefinition()
            {
                Width = new GridLength(100)
            };

            ColumnHeaderGrid.ColumnDefinitions.Add(columnDefinition);
            MainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100) });

            ColumnHeaderGrid.Children.Add(control);
            Grid.SetColumn(control, ColumnHeaderGrid.ColumnDefinitions.IndexOf(columnDefinition));

        }

        private MyContentView GetColumnControl(string check)
        {
            var contentView = new MyContentView();
            // The single tap passes the header view so ColumnHeader_Tap can read its check string.
            // The double tap runs EditColumnCommand from the current binding context.
            contentView.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(x => ColumnHeader_Tap(x)),
                CommandParameter = contentView,
                NumberOfTapsRequired = 1
            });
            contentView.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = (BindingContext as QCPivotTableViewModel).EditColumnCommand,
                NumberOfTapsRequired = 2
            });

            // FontSize is cast from the SmallFontSize application resource, so that key must exist
            // and hold a double.
            var label = new Label()
            {
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(2),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.End,
                FontSize = (double)Application.Current.Resources["SmallFontSize"]
            };

            contentView.Content = label;
            contentView.BindingContext = check;

            // A binding with no path shows the source itself, here the check string.
            label.SetBinding(Label.TextProperty, new Binding()
            {
                Source = contentView.BindingContext
            });

            return contentView;
        }

        private void ColumnHeader_Tap(object item)
        {
            // The location and item selections are cleared before the check is set, mirroring
            // Item_Tap.
            if (item is MyContentView control)
            {
                (BindingContext as QCPivotTableViewModel).SelectedLocation = null;
                (BindingContext as QCPivotTableViewModel).SelectedItem = null;
                (BindingContext as QCPivotTableViewModel).SelectedCheck = control.BindingContext.ToString();
            }
        }

        private void AddRowHeader(Tuple<WBSItem, string> location)
        {
            // Mirrors AddColumnHeader for rows. A 100-unit row is added to both RowHeaderGrid and
            // MainGrid, and the header goes into the new last row.
            var control = GetRowControl(location);
            var rowDefinition = new RowDefinition()
            {
                Height = new GridLength(100)
            };

            RowHeaderGrid.RowDefinitions.Add(rowDefinition);
            MainGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(100) });

            RowHeaderGrid.Children.Add(control);
            Grid.SetRow(control, RowHeaderGrid.RowDefinitions.IndexOf(rowDefinition));
        }

        private MyContentView GetRowControl(Tuple<WBSItem, string> location)
        {
            var contentView = new MyContentView();
            // The single tap passes the header view so RowHeader_Tap can read its tuple. The
            // double tap runs EditRowCommand from the current binding context.
            contentView.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(x => RowHeader_Tap(x)),
                CommandParameter = contentView,
                NumberOfTapsRequired = 1
            });
            contentView.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = (BindingContext as QCPivotTableViewModel).EditRowCommand,
                NumberOfTapsRequired = 2
            });

            var wbsItemLabel = new Label()
            {
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(2),
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = (double)Application.Current.Resources["SmallFontSize"]
            };

            var locationLabel = new Label()
            {
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(2),
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = (double)Application.Current.Resources["SmallFontSize"]
            };

            var stackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    wbsItemLabel,
                    locationLabel
                }
            };

            contentView.Content = stackLayout;
            contentView.BindingContext = location;

            // The path "Item1.FullName" shows the WBSItem's FullName, and the label below shows
            // the location string in Item2.
            wbsItemLabel.SetBinding(Label.TextProperty, new Binding(nameof(location.Item1) + ".FullName")
            {
                Source = contentView.BindingContext
            });

            locationLabel.SetBinding(Label.TextProperty, new Binding(nameof(location.Item2))
            {
                Source = contentView.BindingContext
            });

            return contentView;
        }

        private void RowHeader_Tap(object item)
        {
            // The check and item selections are cleared before the location is set, mirroring
            // Item_Tap.
            if (item is MyContentView control)
            {
                (BindingContext as QCPivotTableViewModel).SelectedCheck = null;
                (BindingContext as QCPivotTableViewModel).SelectedItem = null;
                (BindingContext as QCPivotTableViewModel).SelectedLocation = control.BindingContext as Tuple<WBSItem, string>;
            }
        }
    }
}
