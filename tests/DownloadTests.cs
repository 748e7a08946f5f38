/*
 * Checks Download against the test server: the first load with its files, a second load that asks
 * first, applies module filters and remembers them, and loads that are cancelled or fail. A
 * further test covers listing projects when settings are missing, the server is down, or it
 * reports an unknown API version. OpenModules picks a project and opens the module page. Crc
 * recomputes a file's CRC32 to compare it with the checksum stored in the data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CMSMobile.Helpers.Database;
using CMSMobile.Helpers.Tools;
using CMSMobile.Security;
using Xamarin.Forms;
using Xunit;

namespace CMSMobile.Tests
{
    /// <summary>
    /// Download.
    /// </summary>
    public class DownloadTests
    {
        [Fact]
        public void DownloadLoadsTheChosenModulesWithTheirFiles()
        {
            using var session = new Session();
            session.Download();
            var data = session.Data;
            Assert.Equal(Session.Riverside, data.Project.Name);
            Assert.True(data.DailyReports.Any() && data.Deficiencies.Any() && data.QCLists.Any());
            // Every photo's file exists, and every drawing's file has the CRC stored for it.
            Assert.All(data.Photos, photo => Assert.True(File.Exists(Settings.FilePath + photo.GUID)));
            Assert.All(data.Drawings, drawing => Assert.Equal(drawing.CRC, Crc(Settings.FilePath + drawing.FileName)));
            Assert.True(session.IsEnabled("Daily reports"));
        }

        [Fact]
        public void ASecondDownloadAsksFirstAppliesTheFiltersAndOffersTheLastChoices()
        {
            using var session = new Session();
            session.Download();
            var photos = session.Data.Photos.ToDictionary(x => x.ID, x => Settings.FilePath + x.GUID);
            // Photo 1's file is damaged so its checksum no longer matches. Photo 2's write time is
            // moved to a fixed date, so a fresh fetch would change it.
            File.WriteAllText(photos[1], "damaged");
            File.SetLastWriteTimeUtc(photos[2], new DateTime(2000, 1, 1));
            // The saved copy of the project goes when another download replaces it.
            session.ExitAndReload();

            // Answering the "already loaded" question with no keeps the project, so Download is
            // tapped again and answered yes.
            session.Tap("Download");
            session.Answer("already loaded", false);
            session.Tap("Download");
            session.Answer("already loaded", true);
            var download = OpenModules(session);
            var progress = new List<double>();
            // Every Progress value is recorded so the test can check that it reaches 1.
            download.PropertyChanged += (s, e) => { if (e.PropertyName == "Progress") progress.Add(download.Progress); };
            // Recent reports, open deficiencies, only their photos, no QC lists, sections only.
            var choice = new[] { true, true, true, true, true, true, false, false, true };
            var toggles = session.All<Switch>();
            session.OnMain(() => { for (int i = 0; i < choice.Length; i++) toggles[i].IsToggled = choice[i]; });
            // Picker 0 chooses which drawing type to load.
            session.Pick(0, "Section");
            session.Tap("OK");
            session.WaitForPage<MainView>();

            var data = session.Data;
            Assert.Equal(new[] { 1, 2 }, data.DailyReports.Select(x => x.ID));
            Assert.Equal(new[] { 1 }, data.Deficiencies.Select(x => x.ID));
            Assert.Equal(new[] { 1, 2 }, data.Photos.Select(x => x.ID));
            Assert.Empty(data.QCLists);
            Assert.False(session.IsEnabled("QC lists"));
            Assert.Equal(new[] { "S-201" }, data.Drawings.Select(x => x.Number));
            // A file whose checksum differs is fetched again, one that matches is left alone.
            Assert.Equal(data.Photos[0].CRC, Crc(photos[1]));
            Assert.Equal(new DateTime(2000, 1, 1), File.GetLastWriteTimeUtc(photos[2]));
            Assert.Equal(1, progress.Max());
            // The ?? "" lets both null and empty pass as no saved project.
            Assert.Empty(new ProjectDataManager().LocalProjectName ?? "");

            session.Tap("Download");
            session.Answer("already loaded", true);
            OpenModules(session);
            toggles = session.All<Switch>();
            // The module page offers the switches and drawing type of the last download.
            Assert.Equal(choice, session.OnMain(() => toggles.Select(x => x.IsToggled).ToArray()));
            Assert.Equal("Section", session.OnMain(() => session.All<Picker>()[0].SelectedItem.ToString()));

            // Cancel on the module page, or a load that fails, keeps the loaded project and its ID.
            session.Tap("Cancel");
            OpenModules(session, "Hillview School Extension");
            session.Tap("Cancel");
            session.WaitForPage<DownloadView>();
            // The loaded data object is still the same instance and the saved project ID is still
            // 1.
            Assert.Same(data, session.Data);
            Assert.Equal((int?)1, SettingsManager.LoadSettings().CurrentProjectID);
            download = OpenModules(session, "Hillview School Extension");
            // With the server stopped, every request of the load fails.
            session.StopServer();
            session.Tap("OK");
            session.WaitUntil(() => !download.IsBusy, "The load did not end");
            // Each failed request is reported by itself, the photos asked for included.
            while (session.Phone.WaitForAlert(TimeSpan.FromSeconds(1)) is { } alert)
            {
                Assert.Contains("Controller: ", alert.Message);
                alert.Answer(false);
            }
            Assert.Same(data, session.Data);
            // The project ID is checked in the live settings here, and in the saved ones above.
            Assert.Equal((int?)1, Globals.Instance.Settings.CurrentProjectID);
            session.Tap("Cancel");
            session.WaitForPage<MainView>();
            Assert.True(session.IsEnabled("Daily reports"));
        }

        [Fact]
        public void ProjectsAreListedOnlyFromAReachableServiceOfAKnownApiVersion()
        {
            using var session = new Session();
            session.Tap("Settings");
            session.WaitForPage<SettingsView>();
            session.Type(3, "");
            session.Tap("OK");
            session.WaitForPage<MainView>();
            session.Tap("Download");
            session.Answer("settings are missing", false);
            Assert.IsType<MainView>(session.Page);

            session.Tap("Settings");
            session.WaitForPage<SettingsView>();
            session.Type(3, "127.0.0.1");
            session.Tap("OK");
            session.WaitForPage<MainView>();
            session.StopServer();
            session.Tap("Download");
            session.WaitForPage<DownloadView>();
            var download = session.ViewModel<DownloadViewModel>();
            // The failed request's own message comes first unless it was sent before the page
            // showed.
            var alert = session.Phone.WaitForAlert(Session.Timeout);
            // Depending on timing, the failed APIVersion request may be reported before the
            // "Cannot connect" alert, so it is answered and the next alert awaited.
            if (alert.Message.Contains("Action: APIVersion"))
            {
                alert.Answer(false);
                alert = session.Alert("Cannot connect");
            }
            Assert.Contains("Cannot connect", alert.Message);
            alert.Answer(false);
            session.WaitUntil(() => session.IsEnabled("Refresh"), "Still busy");
            // No projects are listed while the service cannot be reached.
            Assert.Null(download.Projects);

            var file = Path.Combine(session.DataFolder, "old-api.json");
            // Serves two projects with API version 0.9.0, which makes the app ask before listing.
            // Answering no leaves Projects null, and yes lists both projects.
            File.WriteAllText(file, "{\"User\": \"demo\", \"Password\": \"demo-pass\", \"APIVersion\": \"0.9.0\", \"Files\": {}, \"Collections\": {\"projects\": ["
                + "{\"ID\": 1, \"Name\": \"Riverside Office Building\"}, {\"ID\": 2, \"Name\": \"Hillview School Extension\"}]}}");
            session.StartServer($"--data \"{file}\"");
            session.Tap("Refresh");
            session.Answer("API version 0.9.0", false);
            session.WaitUntil(() => session.IsEnabled("Refresh"), "Still busy");
            Assert.Null(download.Projects);
            session.Tap("Refresh");
            session.Answer("API version 0.9.0", true);
            session.WaitUntil(() => download.Projects?.Count == 2, "The projects were not listed");

            var search = session.All<SearchBar>()[0];
            // The search bar filters project names without regard to case.
            session.OnMain(() => search.Text = "HILL");
            Assert.Equal(new[] { "Hillview School Extension" }, download.Projects.Select(x => x.Name));
            session.OnMain(() => search.Text = "");
            Assert.Equal(2, download.Projects.Count);
        }

        /// <summary>
        /// Picks the project on the download page and opens the module page.
        /// </summary>
        private static DownloadViewModel OpenModules(Session session, string project = Session.Riverside)
        {
            session.WaitForPage<DownloadView>();
            var download = session.ViewModel<DownloadViewModel>();
            // Projects load in the background, so the test waits until some are listed.
            session.WaitUntil(() => download.Projects?.Count > 0, "No projects listed");
            session.Select(session.OnMain(() => download.Projects.First(x => x.Name == project)));
            session.Tap("OK");
            session.WaitForPage<DownloadModulesView>();
            return download;
        }

        /// <summary>
        /// The CRC32 is computed over all of the file's bytes.
        /// </summary>
        private static uint Crc(string file) => new CRC32().ComputeChecksum(File.ReadAllBytes(file));
    }
}
