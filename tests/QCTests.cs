/*
 * Tests the QC lists page, the plain list editor and the pivot table editor after a download.
 * Helpers open the lists page, read what it shows, and walk back to the main page to read the
 * upload counts, which each test checks last. Grid sorts the pivot table's views into row headers,
 * column headers and cells by their binding context or tag. The other helpers tap headers and add
 * rows and columns the way a user would. The three tests cover filtering and adding, editing and
 * removing lists; the fields and photos of list items; and row and column handling in the pivot
 * table.
 */
using System.Linq;
using CMSMobile.Helpers.Controls;
using Xunit;

namespace CMSMobile.Tests
{
    /// <summary>
    /// QC lists, the QC list editor and the pivot table.
    /// </summary>
    public class QCTests
    {
        private static QCListsViewModel OpenLists(Session session)
        {
            // Downloads first, so the lists page has data to show.
            session.Download();
            session.Tap("QC lists");
            session.WaitForPage<QCListsView>();
            return session.ViewModel<QCListsViewModel>();
        }

        private static string[] Names(Session session, QCListsViewModel lists)
        {
            return session.OnMain(() => lists.QCLists.Select(x => x.Name).ToArray());
        }

        private static int[] UploadCounts(Session session)
        {
            // OK leaves each page, back to the main page.
            while (!(session.Page is MainView))
            {
                var page = session.Page;
                session.Tap("OK");
                // The message names the type of the page that did not close.
                session.WaitUntil(() => session.Page != page, "OK did not leave " + page.GetType().Name);
            }
            session.Tap("Upload");
            session.WaitForPage<UploadView>();
            var upload = session.ViewModel<UploadViewModel>();
            // The counts come in the order added, modified, deleted, which is the order the tests
            // compare.
            return new[] { upload.QCListsAdded, upload.QCListsModified, upload.QCListsDeleted };
        }

        [Fact]
        public void QCListsAreFilteredAddedAsListOrPivotEditedAndRemoved()
        {
            using var session = new Session();
            var lists = OpenLists(session);
            // Both lists are shown before filtering; the phase picker then narrows them to one.
            Assert.Equal(new[] { "Slab ground floor", "Cable trays" }, Names(session, lists));
            session.Pick(0, "Acceptance");
            Assert.Equal(new[] { "Cable trays" }, Names(session, lists));
            session.Pick(0, "(None)");
            // The text filter ignores case, since upper-case text still matches.
            session.Type(0, "SLAB");
            Assert.Equal(new[] { "Slab ground floor" }, Names(session, lists));
            session.Type(0, "");

            session.Tap("Add");
            session.WaitForPage<AddQCListView>();
            // OK stays off until a phase and a trade are picked.
            Assert.False(session.IsEnabled("OK"));
            session.Pick(0, "Preparation");
            session.Pick(1, "Roofing");
            session.Tap("OK");
            session.WaitForPage<QCListView>();
            var added = session.ViewModel<QCListViewModel>().QCList;
            // Add opens the plain list editor, and the list it creates is not a matrix.
            Assert.False(added.IsMatrix);
            // 1 and 3 are the IDs of the phase and trade picked above.
            Assert.Equal((1, 3), (added.QCPhaseID.Value, added.QCTradeID.Value));
            session.Tap("OK");

            session.WaitForPage<QCListsView>();
            session.Tap("Add pivot table");
            session.WaitForPage<AddQCListView>();
            session.Pick(0, "Execution");
            session.Pick(1, "Electrical");
            session.Tap("OK");
            session.WaitForPage<QCPivotTableView>();
            // Add pivot table opens the pivot table editor, and its list has IsMatrix set.
            Assert.True(session.ViewModel<QCPivotTableViewModel>().QCList.IsMatrix);
            session.Tap("OK");

            session.WaitForPage<QCListsView>();
            // The two added lists and the original two make four.
            Assert.Equal(4, session.OnMain(() => lists.QCLists.Count));
            session.Select(session.Data.QCLists.Single(x => x.Name == "Cable trays"));
            session.Tap("Edit");
            // An existing list opens in the editor of its kind: the pivot list in the pivot table
            // and the other list in the plain editor.
            session.WaitForPage<QCPivotTableView>();
            session.Tap("OK");
            session.WaitForPage<QCListsView>();
            session.Select(session.Data.QCLists.Single(x => x.Name == "Slab ground floor"));
            session.Tap("Edit");
            session.WaitForPage<QCListView>();
            session.Tap("OK");
            session.WaitForPage<QCListsView>();
            session.Tap("Remove");
            session.Answer("remove", true);
            // The removed list leaves the page, so the count drops to three.
            session.WaitUntil(() => session.OnMain(() => lists.QCLists.Count) == 3, "The list was not removed");
            // The list stays in the data, marked as deleted, so the upload can send the removal.
            Assert.Equal(ObjectState.Deleted, session.Data.QCLists.Single(x => x.Name == "Slab ground floor").ObjectState);
            // Two added, none modified, one deleted: lists opened with Edit and closed with OK
            // without changes are not counted as modified.
            Assert.Equal(new[] { 2, 0, 1 }, UploadCounts(session));
        }

        [Fact]
        public void QCListEditorChangesTheListAndAddsEditsAndRemovesItems()
        {
            using var session = new Session();
            OpenLists(session);
            var slab = session.Data.QCLists.Single(x => x.Name == "Slab ground floor");
            session.Select(slab);
            session.Tap("Edit");
            session.WaitForPage<QCListView>();
            var editor = session.ViewModel<QCListViewModel>();
            // A fixed date to compare with what the date picker writes into the list.
            var checkedOn = new System.DateTime(2024, 5, 6);
            session.OnMain(() =>
            {
                // Setting the controls on the main thread passes the values through the bindings
                // into the list.
                session.All<Xamarin.Forms.Editor>()[0].Text = "Slab GF";
                session.All<NullableDatePicker>()[0].Date = checkedOn;
            });
            // The name and the date reach the list at once, and the list is marked as modified.
            Assert.Equal(("Slab GF", (System.DateTime?)checkedOn, ObjectState.Modified), (slab.Name, slab.CheckedOn, slab.ObjectState));

            session.Tap("Add");
            session.WaitForPage<QCItemView>();
            var picture = System.IO.Path.Combine(session.DataFolder, "qc.jpg");
            // Only the file's presence matters here; its bytes are not checked.
            System.IO.File.WriteAllBytes(picture, new byte[] { 1, 2, 3 });
            session.Phone.Tools.NextPicture = picture;
            // The first picker on the item page is titled Section and selects the WBS item.
            Assert.Equal("Section", session.OnMain(() => session.All<Xamarin.Forms.Picker>()[0].Title));
            session.Pick(0, "Building A / Ground floor / Lobby");
            session.Type(0, "Axis F");
            session.Type(1, "Concrete");
            session.OnMain(() =>
            {
                var editors = session.All<Xamarin.Forms.Editor>();
                editors[0].Text = "Surface finish";
                editors[1].Text = "Smooth";
                editors[2].Text = "Fine";
                session.All<Xamarin.Forms.Switch>()[0].IsToggled = true;
            });
            // Photos takes the next picture, adding a photo to the project and its ID to the item.
            session.Tap("Photos");
            var item = session.ViewModel<QCItemViewModel>().QCItem;
            // 4 is the ID of the section picked above; every field is written into the item before
            // OK.
            Assert.Equal(("Surface finish", "Smooth", "Fine", "Axis F", "Concrete", true, 4), (item.Check, item.AcceptanceCriteria, item.Comments, item.Location, item.Category, item.CheckOK, item.WBSItemID.Value));
            // The item keeps photo IDs, and its only one is the ID of the single added photo.
            Assert.Equal(session.Data.Photos.Single(x => x.ObjectState == ObjectState.Added).ID, item.Photos.Single());
            session.Tap("OK");

            session.WaitForPage<QCListView>();
            var first = slab.QCItems.Single(x => x.ID == 1);
            session.Select(first);
            session.Tap("Edit");
            session.WaitForPage<QCItemView>();
            // The existing item opens with its check switched on, so turning the switch off can be
            // seen on the item.
            Assert.True(session.OnMain(() => session.All<Xamarin.Forms.Switch>()[0].IsToggled));
            session.OnMain(() => session.All<Xamarin.Forms.Switch>()[0].IsToggled = false);
            Assert.False(first.CheckOK);
            session.Tap("OK");

            session.WaitForPage<QCListView>();
            session.Select(slab.QCItems.Single(x => x.ID == 2));
            session.Tap("Remove");
            session.Answer("remove", true);
            // Two original items plus the added one, less the removed one, leave two on the page.
            session.WaitUntil(() => session.OnMain(() => editor.QCItems.Count) == 2, "The item was not removed");
            // The removed item stays among the list's items, marked as deleted.
            Assert.Equal(ObjectState.Deleted, slab.QCItems.Single(x => x.ID == 2).ObjectState);
            Assert.Equal(new[] { 1, 2, 1 }, UploadCounts(session));
        }

        /// <summary>
        /// The pivot table's row headers, column headers and cells, told apart by what they stand for.
        /// </summary>
        private static (MyContentView[] Rows, MyContentView[] Columns, MyContentView[] Cells) Grid(Session session)
        {
            var views = session.All<MyContentView>();
            // Row headers bind to a tuple of WBS item and location, column headers bind to the
            // check text, and cells carry their QC item in Tag.
            return (views.Where(x => x.BindingContext is System.Tuple<WBSItem, string>).ToArray(), views.Where(x => x.BindingContext is string).ToArray(), views.Where(x => x.Tag is QCItem).ToArray());
        }

        /// <summary>
        /// A single tap on a header or cell of the pivot table.
        /// </summary>
        private static void TapView(Session session, MyContentView view)
        {
            session.OnMain(() =>
            {
                var tap = (Xamarin.Forms.TapGestureRecognizer)view.GestureRecognizers[0];
                // Runs the first gesture recognizer's command with its own parameter, as a tap on
                // the view would.
                tap.Command.Execute(tap.CommandParameter);
            });
        }

        private static void AddRow(Session session, string wbsItem, string location)
        {
            session.Tap("Add row");
            var page = session.WaitForPage<SelectLocationView>();
            // The WBS item is looked up by full name in the location page's view model and
            // selected there.
            session.Select(session.OnMain(() => ((SelectLocationViewModel)page.BindingContext).WBSItems.First(x => x.FullName == wbsItem)));
            session.Type(0, location);
            session.Tap("OK");
            session.WaitForPage<QCPivotTableView>();
        }

        private static void AddColumn(Session session, string check)
        {
            session.Tap("Add column");
            session.WaitForPage<GetTextView>();
            session.Type(0, check);
            session.Tap("OK");
            session.WaitForPage<QCPivotTableView>();
        }

        [Fact]
        public void PivotTableAddsRowsAndColumnsRefusesDuplicatesAndRemovesThemFromThePage()
        {
            using var session = new Session();
            OpenLists(session);
            session.Select(session.Data.QCLists.Single(x => x.Name == "Cable trays"));
            session.Tap("Edit");
            session.WaitForPage<QCPivotTableView>();
            var grid = Grid(session);
            // The opened pivot list starts with one row, one column and one cell.
            Assert.Equal((1, 1, 1), (grid.Rows.Length, grid.Columns.Length, grid.Cells.Length));
            var item = (QCItem)grid.Cells[0].Tag;
            // Toggles the switch inside the first cell; turning it off marks the cell's item
            // unchecked and modified.
            session.OnMain(() => session.All<Xamarin.Forms.Switch>(grid.Cells[0])[0].IsToggled = false);
            Assert.Equal((false, ObjectState.Modified), (item.CheckOK, item.ObjectState));

            AddRow(session, "Building A / Ground floor / Lobby", "Hall");
            AddColumn(session, "Bolt torque");
            grid = Grid(session);
            // One more row and one more column make a two-by-two table, so there are four cells.
            Assert.Equal((2, 2, 4), (grid.Rows.Length, grid.Columns.Length, grid.Cells.Length));
            AddColumn(session, "Bolt torque");
            // The same check is refused with an alert, and no column is added.
            session.Alert("already been added").Answer(false);
            AddRow(session, "Building A / Basement", "Room 0.12");
            // The existing row's section and location are refused in the same way.
            session.Alert("already been added").Answer(false);
            // Still four cells, because neither refused addition created any.
            Assert.Equal(4, Grid(session).Cells.Length);

            // Tapping a row header selects it for Remove row.
            TapView(session, grid.Rows.Single(x => ((System.Tuple<WBSItem, string>)x.BindingContext).Item2 == "Hall"));
            session.Tap("Remove row");
            session.Answer("remove this row", true);
            // The removal follows the confirmed alert, so the test waits for the header to leave
            // the page.
            session.WaitUntil(() => Grid(session).Rows.Length == 1, "The row header stayed");
            // Removing the original column leaves the new column and the original row, so a single
            // cell remains.
            TapView(session, grid.Columns.Single(x => (string)x.BindingContext == "Fixing distance"));
            session.Tap("Remove column");
            session.Answer("remove this column", true);
            session.WaitUntil(() => Grid(session).Columns.Length == 1, "The column header stayed");
            Assert.Single(Grid(session).Cells);

            // The removed row and column can be added again, and each cell stands in its headers'
            // row and column.
            AddRow(session, "Building A / Ground floor / Lobby", "Hall");
            AddColumn(session, "Fixing distance");
            grid = Grid(session);
            // The row and column added again get new cells, four in all.
            Assert.Equal((2, 2, 4), (grid.Rows.Length, grid.Columns.Length, grid.Cells.Length));

            // An edited row or column keeps its cells under the new header.
            TapView(session, grid.Rows.Single(x => ((System.Tuple<WBSItem, string>)x.BindingContext).Item2 == "Hall"));
            // Edit row reuses the location page, and Edit column reuses the text page.
            session.Tap("Edit row");
            session.WaitForPage<SelectLocationView>();
            session.Type(0, "Foyer");
            session.Tap("OK");
            session.WaitForPage<QCPivotTableView>();
            grid = Grid(session);
            Assert.Equal(new[] { "Foyer", "Room 0.12" }, grid.Rows.Select(x => ((System.Tuple<WBSItem, string>)x.BindingContext).Item2).OrderBy(x => x));
            TapView(session, grid.Columns.Single(x => (string)x.BindingContext == "Fixing distance"));
            session.Tap("Edit column");
            session.WaitForPage<GetTextView>();
            session.Type(0, "Fixing gap");
            session.Tap("OK");
            session.WaitForPage<QCPivotTableView>();
            grid = Grid(session);
            Assert.Equal(new[] { "Bolt torque", "Fixing gap" }, grid.Columns.Select(x => (string)x.BindingContext).OrderBy(x => x));
            Assert.Equal(4, grid.Cells.Length);
            // Every cell must sit in the grid row of the header with its location and in the grid
            // column of the header with its check, which shows that renames moved the cells with
            // their headers.
            foreach (var cell in grid.Cells)
            {
                var row = grid.Rows.Single(x => ((System.Tuple<WBSItem, string>)x.BindingContext).Item2 == ((QCItem)cell.Tag).Location);
                var column = grid.Columns.Single(x => (string)x.BindingContext == ((QCItem)cell.Tag).Check);
                Assert.Equal((Xamarin.Forms.Grid.GetRow(row), Xamarin.Forms.Grid.GetColumn(column)), (Xamarin.Forms.Grid.GetRow(cell), Xamarin.Forms.Grid.GetColumn(cell)));
            }
            session.Tap("OK");
            session.WaitForPage<QCListsView>();
            session.Tap("Edit");
            session.WaitForPage<QCPivotTableView>();
            grid = Grid(session);
            // Reopening the list shows the same two-by-two table.
            Assert.Equal((2, 2, 4), (grid.Rows.Length, grid.Columns.Length, grid.Cells.Length));
            // The first cell's item went with the removed original column and is marked as
            // deleted.
            Assert.Equal(ObjectState.Deleted, item.ObjectState);
            Assert.Equal(new[] { 4, 0, 1 }, UploadCounts(session));
        }
    }
}
