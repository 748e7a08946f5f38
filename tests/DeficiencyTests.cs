/*
 * Drives the deficiencies list, the deficiency editor with its causer rows, and the company picker
 * through a Session on downloaded sample data. Each test checks the data directly after UI
 * actions, and two of them read the upload page's counts to see what would be sent. AddCauser goes
 * through the company picker and returns what it offered. TapCommand runs a command button found
 * by its binding. UploadCounts leaves the list for the main page and opens Upload. The third test
 * shows that added causers survive an exit and reload.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace CMSMobile.Tests
{
    /// <summary>
    /// The deficiencies list and the deficiency editor.
    /// </summary>
    public class DeficiencyTests
    {
        [Fact]
        public void ListFiltersAddsEditsAndRemoves()
        {
            using var session = new Session();
            session.Download();
            session.Tap("Deficiencies");
            session.WaitForPage<DeficienciesView>();
            var list = session.ViewModel<DeficienciesViewModel>();
            string[] Shown() => session.OnMain(() => list.Deficiencies.Select(x => x.Description).ToArray());
            // The download holds two deficiencies.
            Assert.Equal(2, Shown().Length);

            // Field 0 filters descriptions without regard to case.
            session.Type(0, "CRACK");
            Assert.Equal(new[] { "Crack in basement wall" }, Shown());
            session.Type(0, "");
            // Picker 0 filters by status and picker 1 by location. Both apply together, so "Done"
            // plus the basement location leaves nothing, and clearing only the status shows the
            // crack again.
            session.Pick(0, "Done");
            Assert.Equal(new[] { "Damaged door frame" }, Shown());
            session.Pick(1, "Building A / Basement");
            Assert.Empty(Shown());
            session.Pick(0, "(None)");
            Assert.Equal(new[] { "Crack in basement wall" }, Shown());
            session.Pick(1, "(None)");

            session.Tap("Add");
            session.WaitForPage<DeficiencyView>();
            var added = session.ViewModel<DeficiencyViewModel>().Deficiency;
            // The description is an Editor, set directly on the main thread.
            session.OnMain(() => session.All<Editor>()[0].Text = "Loose handrail");
            session.Tap("OK");
            session.WaitForPage<DeficienciesView>();
            Assert.Contains("Loose handrail", Shown());
            Assert.Equal(ObjectState.Added, added.ObjectState);
            // A new deficiency starts with the status "Open".
            Assert.Equal("Open", added.Status.Name);

            var crack = session.Data.Deficiencies.Single(x => x.ID == 1);
            session.Select(crack);
            session.Tap("Edit");
            session.WaitForPage<DeficiencyView>();
            session.Type(0, "Room 0.04");
            session.Tap("OK");
            session.WaitForPage<DeficienciesView>();
            Assert.Equal("Room 0.04", crack.Location);

            var door = session.Data.Deficiencies.Single(x => x.ID == 2);
            session.Select(door);
            session.Tap("Remove");
            // The question is matched by this part of its text.
            session.Answer("remove this deficiency", true);
            session.WaitUntil(() => !list.Deficiencies.Contains(door), "The deficiency stayed in the list");

            var upload = UploadCounts(session);
            // The counts are one added (Loose handrail), one modified (the crack's location) and
            // one deleted (the door frame).
            Assert.Equal((1, 1, 1), (upload.DeficienciesAdded, upload.DeficienciesModified, upload.DeficienciesDeleted));
        }

        [Fact]
        public void EditorSetsFieldsCausersAndPhotos()
        {
            using var session = new Session();
            session.Download();
            session.Tap("Deficiencies");
            session.WaitForPage<DeficienciesView>();
            var crack = session.Data.Deficiencies.Single(x => x.ID == 1);
            session.Select(crack);
            session.Tap("Edit");
            session.WaitForPage<DeficiencyView>();
            var editor = session.ViewModel<DeficiencyViewModel>();

            // Pickers 0 to 2 set location, type and status, which the line below checks as IDs 4,
            // 2 and 2.
            session.Pick(0, "Building A / Ground floor / Lobby");
            session.Pick(1, "Damage");
            session.Pick(2, "In progress");
            var deadline = DateTime.Today.AddDays(3);
            session.OnMain(() => session.All<Helpers.Controls.NullableDatePicker>()[0].Date = deadline);
            Assert.Equal((4, 2, 2, deadline), (crack.WBSItemID, crack.DeficiencyTypeID, crack.StatusID, crack.Deadline));
            // The clear button has no text, so it is found through its command.
            TapCommand(session, editor.ClearDeadlineCommand);
            Assert.Null(crack.Deadline);

            string[] Causers() => session.OnMain(() => editor.DeficiencyCauserVMs.Select(x => x.CompanyName).ToArray());
            Assert.Equal(new[] { "Miller Construction", "Stone & Sons Earthworks" }, Causers());
            // The row of Stone's causer, as the list view builds it from its template.
            var row = session.OnMain(() => ((ITemplatedItemsView<Cell>)session.All<ListView>()[0]).TemplatedItems[1]);
            var stone = (DeficiencyCauserViewModel)row.BindingContext;
            // Index 2, the third entry of the row's status picker, gives StatusID 3.
            session.OnMain(() => session.All<Picker>(row)[0].SelectedIndex = 2);
            Assert.Equal(3, stone.Causer.StatusID);
            session.OnMain(() => session.All<Helpers.Controls.NullableDatePicker>(row)[0].Date = deadline);
            Assert.Equal(deadline, stone.Causer.Deadline);
            // Passing the row as root limits the search to that row's own clear button.
            TapCommand(session, stone.ClearDeadlineCommand, row);
            Assert.Null(stone.Causer.Deadline);

            // The picker offers only companies that are not yet causers: Miller and Stone are, so
            // Becker alone is left.
            Assert.Equal(new[] { "Becker Electrical" }, AddCauser(session, "Becker Electrical"));
            var becker = crack.DeficiencyCausers.Single(x => x.CompanyID == 2);
            Assert.Equal(ObjectState.Added, becker.ObjectState);

            var miller = crack.DeficiencyCausers.Single(x => x.CompanyID == 1);
            session.Select(session.OnMain(() => editor.DeficiencyCauserVMs.First(x => x.Causer == miller)));
            session.Tap("Remove");
            // Removing a causer that was downloaded marks it Deleted and hides it from the list
            // instead of dropping it from the data.
            Assert.Equal(ObjectState.Deleted, miller.ObjectState);
            Assert.DoesNotContain("Miller Construction", Causers());
            // Becker is now a causer, so only Miller is offered. Choosing it brings the deleted
            // row back, so there are still 3 causers and Miller's state is Modified rather than a
            // new Added row.
            Assert.Equal(new[] { "Miller Construction" }, AddCauser(session, "Miller Construction"));
            Assert.Contains("Miller Construction", Causers());
            Assert.Equal(3, crack.DeficiencyCausers.Count);
            Assert.Equal(ObjectState.Modified, miller.ObjectState);

            session.Phone.Tools.NextPicture = PhotoTests.WritePicture(session);
            session.Tap("Photos");
            var photo = session.Data.Photos.Single(x => x.ObjectState == ObjectState.Added);
            // The new photo is linked after the deficiency's existing photo 2.
            Assert.Equal(new[] { 2, photo.ID }, crack.Photos);
            session.Tap("OK");
            session.WaitForPage<DeficienciesView>();

            var upload = UploadCounts(session);
            // The deficiency, Stone's and Miller's causers changed; Becker's causer and the photo are new.
            Assert.Equal((1, 3, 0), (upload.DeficienciesAdded, upload.DeficienciesModified, upload.DeficienciesDeleted));
            // The photo is counted on its own, apart from the deficiency counts.
            Assert.Equal(1, upload.PhotosAdded);
        }

        [Fact]
        public void NewCausersAndPhotoTakersAreKeptAcrossExitAndStart()
        {
            using var session = new Session();
            session.Download();
            session.Tap("Deficiencies");
            session.WaitForPage<DeficienciesView>();
            session.Select(session.Data.Deficiencies.Single(x => x.ID == 2));
            session.Tap("Edit");
            session.WaitForPage<DeficiencyView>();
            AddCauser(session, "Becker Electrical");
            AddCauser(session, "Stone & Sons Earthworks");
            session.Tap("OK");
            session.WaitForPage<DeficienciesView>();
            session.Tap("OK");
            session.WaitForPage<MainView>();

            session.ExitAndReload();
            var causers = session.Data.Deficiencies.Single(x => x.ID == 2).DeficiencyCausers;
            // Deficiency 2 starts with company 1 as its causer; companies 2 and 3 are added and
            // remain Added after the reload.
            Assert.Equal(new int?[] { 1, 2, 3 }, causers.Select(x => x.CompanyID).OrderBy(x => x));
            Assert.Equal(2, causers.Count(x => x.ObjectState == ObjectState.Added));
            session.Tap("Photos");
            session.WaitForPage<PhotosView>();
            // Filtering the photos page by Anna Miller lists two photos after the reload.
            session.Pick(0, "Anna Miller");
            Assert.Equal(2, session.ViewModel<PhotosViewModel>().Photos.Count);
        }

        /// <summary>
        /// Adds a causer through the company picker; returns the companies the picker offered.
        /// </summary>
        private static string[] AddCauser(Session session, string company)
        {
            session.Tap("Add");
            session.WaitForPage<SelectCompanyView>();
            var picker = session.ViewModel<SelectCompanyViewModel>();
            // The offered names are read before selecting so the caller can check what the picker
            // left out.
            var offered = picker.Companies.Select(x => x.Name).ToArray();
            session.Select(picker.Companies.First(x => x.Name == company));
            session.Tap("OK");
            session.WaitForPage<DeficiencyView>();
            return offered;
        }

        /// <summary>
        /// Taps the button (one without text) that is bound to the command.
        /// </summary>
        internal static void TapCommand(Session session, Command command, Element root = null)
        {
            // Single fails unless exactly one button under root is bound to the command.
            var button = session.All<Button>(root).Single(x => x.Command == command);
            Assert.True(session.OnMain(() => button.IsEnabled), "The button is disabled");
            // Runs the command with the button's own parameter, as a tap would.
            session.OnMain(() => button.Command.Execute(button.CommandParameter));
        }

        /// <summary>
        /// Goes back to the main page and opens Upload; its view model holds the counts.
        /// </summary>
        internal static UploadViewModel UploadCounts(Session session)
        {
            // OK leaves the deficiencies list for the main page, where Upload is reached.
            session.Tap("OK");
            session.WaitForPage<MainView>();
            session.Tap("Upload");
            session.WaitForPage<UploadView>();
            return session.ViewModel<UploadViewModel>();
        }
    }
}
