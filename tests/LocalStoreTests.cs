/*
 * Covers how the downloaded project is saved into the local SQLite store at exit and offered again
 * at the next start. The main test makes unsent changes, lets one exit fail on a locked store,
 * then exits properly. After a restart it checks that the loaded data matches a JSON snapshot,
 * that stored IDs resolve to their items and that the changes upload. It then breaks the store by
 * dropping a table before the load question is answered, and finally answers no to see the store
 * cleared. The second test checks that ClearFiles empties the file folder and forgets the project
 * name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CMSMobile.Helpers.Database;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CMSMobile.Tests
{
    /// <summary>
    /// The project saved at exit and offered at the next start.
    /// </summary>
    public class LocalStoreTests
    {
        [Fact]
        public async System.Threading.Tasks.Task ExitSavesTheProjectAndTheNextStartLoadsItOrClearsIt()
        {
            using var session = new Session();
            session.Download();
            var data = session.Data;
            // Unsent changes, as the editors make them.
            session.OnMain(() =>
            {
                // Adds a child under the first WBS item and renames it, and marks a daily report
                // as modified by hand, so that both kinds of change must survive the save.
                data.AddWBSItem(data.WBSItems[0]).Name = "Level 3";
                data.DailyReports[0].Comments = "Changed";
                data.DailyReports[0].ObjectState = ObjectState.Modified;
            });
            // The snapshot is taken before any save, so the comparison after the reload covers the
            // changes made just above.
            var before = Snapshot(data);
            var viewModel = session.ViewModel<MainViewModel>();
            var progress = new List<double>();
            viewModel.PropertyChanged += (s, e) =>
            {
                // Progress may be raised from another thread, so the list is locked on every add
                // and on every read.
                if (e.PropertyName == nameof(MainViewModel.Progress)) lock (progress) progress.Add(viewModel.Progress);
            };

            // A store that cannot be written is reported, and the app stays open and usable.
            using (var store = new SQLite.SQLiteConnection(session.Phone.Tools.DBPath))
            {
                // An exclusive transaction held on this connection makes the app's save fail with
                // a locked error until the using block ends.
                store.Execute("BEGIN EXCLUSIVE");
                session.Tap("Exit");
                session.Answer("really want to exit", true);
                session.Answer("save the project", true);
                Assert.Equal("Error", session.Alert("locked").Title);
                session.WaitUntil(() => session.IsEnabled("Exit"), "The failed save left the main page busy");
            }
            // Closed not being completed shows that the failed save did not close the app.
            Assert.False(session.Phone.Tools.Closed.IsCompleted);

            session.Tap("Exit");
            session.Answer("really want to exit", true);
            session.Answer("save the project", true);
            // Closed completes when the app closes, which happens here only after a successful
            // save.
            await session.Phone.Tools.Closed.WaitAsync(Session.Timeout);
            lock (progress) Assert.Equal(1.0, progress.Last());

            session.Restart();
            // At start the app asks by name whether to load the saved project, and yes loads it.
            session.Answer($"\"{Session.Riverside}\" is saved", true);
            session.WaitUntil(() => session.ViewModel<MainViewModel>()?.ProjectName == Session.Riverside && session.IsEnabled("Daily reports"), "The project was not loaded");
            data = session.Data;
            Assert.Equal(before, Snapshot(data));
            // The loaded data still needs synchronizing, because the unsent changes were saved
            // along with it.
            Assert.True(data.SynchronizationRequired);
            foreach (var text in new[] { "Upload", "Daily reports", "Deficiencies", "Photos", "Drawings", "QC lists", "Addresses", "Project options" })
            {
                Assert.True(session.IsEnabled(text), text);
            }
            // Each stored ID is linked again to the item it names.
            var links = new List<(int? ID, DatabaseItem Item)>();
            // Each pair holds a stored ID and the object it resolved to, and both must name the
            // same item; a null ID passes only with a null item.
            links.AddRange(data.DailyReports.SelectMany(x => x.Workers).Select(x => (x.CompanyID, (DatabaseItem)x.Company)));
            links.AddRange(data.DailyReports.SelectMany(x => x.WorkItems).Select(x => (x.WBSItemID, (DatabaseItem)x.WBSItem)));
            links.AddRange(data.DailyReports.SelectMany(x => x.MachineOperations).Select(x => (x.MachineID, (DatabaseItem)x.Machine)));
            links.AddRange(data.Deficiencies.SelectMany(x => x.DeficiencyCausers).Select(x => (x.CompanyID, (DatabaseItem)x.Company)));
            links.AddRange(data.Deficiencies.Select(x => (x.StatusID, (DatabaseItem)x.Status)));
            links.AddRange(data.QCLists.Select(x => (x.QCPhaseID, (DatabaseItem)x.QCPhase)));
            links.AddRange(data.QCLists.SelectMany(x => x.QCItems).Select(x => (x.WBSItemID, (DatabaseItem)x.WBSItem)));
            links.AddRange(data.Photos.Select(x => (x.WBSItemID, (DatabaseItem)x.WBSItem)));
            links.AddRange(data.Photos.Select(x => (x.PhotoTakenByID, (DatabaseItem)x.PhotoTakenBy)));
            Assert.All(links, x => Assert.Equal(x.ID, x.Item?.ID));
            // The unsent changes are sent to the project they came from.
            session.Tap("Upload");
            session.WaitForPage<UploadView>();
            session.Tap("Upload");
            session.WaitUntil(() => !data.SynchronizationRequired && session.IsEnabled("OK"), "The changes were not sent");

            // A store that cannot be read is reported, and no project is loaded.
            session.Restart();
            // The question is fetched first and answered only after the table is dropped, so the
            // load starts on a broken store.
            var question = session.Alert("is saved");
            using (var store = new SQLite.SQLiteConnection(session.Phone.Tools.DBPath))
            {
                // Without the photo table the load fails with a missing-table error.
                store.Execute("DROP TABLE Photo");
            }
            question.Answer(true);
            Assert.Equal("Error", session.Alert("no such table").Title);
            session.WaitUntil(() => session.IsEnabled("Download"), "The failed load left the main page busy");
            // Upload stays off because no project was loaded.
            Assert.False(session.IsEnabled("Upload"));

            // No: the store is cleared and the question not asked again.
            session.Restart();
            session.Answer("is saved", false);
            // After the no answer, a second restart shows no question within a second, because the
            // store was cleared.
            session.Restart();
            session.WaitForPage<MainView>();
            Assert.Null(session.Phone.WaitForAlert(System.TimeSpan.FromSeconds(1)));
            // A fresh manager reads the store, so a null name shows that no project is saved.
            Assert.Null(new ProjectDataManager().LocalProjectName);
        }

        [Fact]
        public void ClearFilesDeletesThePhotoAndDrawingFilesAndTheStore()
        {
            using var session = new Session();
            session.Download();
            var manager = new ProjectDataManager();
            // Saving first writes files and the store into the file folder, so the folder is known
            // to hold files before it is cleared.
            manager.SaveData(session.Data);
            Assert.NotEmpty(Directory.GetFiles(session.Phone.Tools.FilePath));
            manager.ClearFiles();
            Assert.Empty(Directory.GetFiles(session.Phone.Tools.FilePath));
            Assert.Null(manager.LocalProjectName);
        }

        /// <summary>
        /// The project's data as JSON, the whole WBS tree included; drawing kinds are not kept.
        /// </summary>
        private static string Snapshot(Data data)
        {
            var json = JObject.FromObject(data);
            // WBSItems is replaced by the flat list from GetAllWBSItems, ordered by ID, so the
            // snapshot covers every item in a fixed order.
            json["WBSItems"] = JArray.FromObject(data.GetAllWBSItems().OrderBy(x => x.ID));
            // Removing drawing kinds keeps them out of the comparison.
            json.Remove("DrawingKinds");
            return json.ToString();
        }
    }
}
