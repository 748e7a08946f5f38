/*
 * Checks the information page and the update check against the session's server. Before each check
 * the test sets the phone tools' version, so that the offered version compares as either equal or
 * newer. The test then answers the alerts the check raises and waits for its button to be enabled
 * again, which marks the end of the check. The second test follows a yes answer through
 * downloading the update file, the progress reports and the opening of the saved file. Each test
 * ends by stopping the server, which shows that a failure is reported and leaves the page usable.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace CMSMobile.Tests
{
    /// <summary>
    /// The information page, and the update check of the main page.
    /// </summary>
    public class InformationTests
    {
        [Fact]
        public void InformationShowsVersionsOpensTheWebsiteAndChecksForUpdates()
        {
            using var session = new Session();
            session.WaitForPage<MainView>();
            session.Phone.Tools.Version = "2.0.0";
            session.Tap("Info");
            session.WaitForPage<InformationView>();
            var labels = session.All<Label>();
            var texts = session.OnMain(() => labels.Select(x => x.Text).ToList());
            // One label must end with the version set above, another must show the app's own
            // version, and one must carry the current year.
            Assert.Contains(texts, x => x != null && x.EndsWith(" 2.0.0"));
            Assert.Contains("1.0.0", texts);
            Assert.Contains(texts, x => x != null && x.Contains(DateTime.Now.Year.ToString()));

            // The website label is the only label with a gesture recognizer; running its command
            // has the same effect as a tap.
            var website = labels.Single(x => x.GestureRecognizers.Any());
            session.OnMain(() => ((TapGestureRecognizer)website.GestureRecognizers[0]).Command.Execute(null));
            // The address passed to the phone must be the label's own text.
            Assert.Equal(new[] { session.OnMain(() => website.Text) }, session.Phone.Tools.Websites);

            // The stand-in offers 2.0.0: up to date with 2.0.0, asked for and opened with 1.9. The
            // button is turned off and on again on the main thread.
            var check = session.Button("Check for updates");
            // Counts IsEnabled changes that are raised off the main thread; the count must still
            // be zero after both runs.
            var offMain = 0;
            check.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Button.IsEnabled) && !session.Phone.MainThread.IsCurrent) offMain++; };
            session.Tap("Check for updates");
            // With the same version installed, the check reports that the app is up to date, and
            // answering no closes that alert.
            session.Answer("latest version", false);
            session.WaitUntil(() => session.IsEnabled("Check for updates"), "The check did not end");
            session.Phone.Tools.Version = "1.9";
            session.Tap("Check for updates");
            session.Answer("Version 2.0.0 is available", true);
            // Answering yes opens the website, so the count of opened websites goes from one, left
            // by the label tap, to two.
            session.WaitUntil(() => session.Phone.Tools.Websites.Count == 2, "The website was not opened");
            session.WaitUntil(() => session.IsEnabled("Check for updates"), "The check did not end");
            Assert.Equal(0, offMain);

            // An unreachable service is reported, and the page stays usable.
            session.StopServer();
            session.Tap("Check for updates");
            // The failure must surface as an alert titled Error, and the button must come back on
            // afterwards.
            Assert.Equal("Error", session.Alert("").Title);
            session.WaitUntil(() => session.IsEnabled("Check for updates"), "The failed check left the page busy");

            session.Tap("OK");
            session.WaitForPage<MainView>();
        }

        [Fact]
        public async System.Threading.Tasks.Task CheckForUpdatesDownloadsTheNewerFileWithProgressAndOpensIt()
        {
            using var session = new Session();
            session.WaitForPage<MainView>();
            session.Phone.Tools.Version = "1.9";
            var viewModel = session.ViewModel<MainViewModel>();
            // Progress changes may be raised from a background thread, so they are gathered in a
            // concurrent queue.
            var progress = new System.Collections.Concurrent.ConcurrentQueue<double>();
            viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(MainViewModel.Progress)) progress.Enqueue(viewModel.Progress);
            };
            session.Tap("Check for updates");
            session.Answer("Version 2.0.0 is available", true);
            session.WaitUntil(() => session.Phone.Tools.OpenedFiles.Count == 1, "The update was not opened");

            var file = session.Phone.Tools.OpenedFiles[0];
            // The saved file must match, byte for byte, what the server serves at the update path.
            var expected = await session.Http.GetByteArrayAsync("update/CMSMobile.apk");
            Assert.Equal(expected, File.ReadAllBytes(file));
            // The last progress value must be 1.0, which means the download completed.
            Assert.Equal(1.0, progress.Last());
            // After the download the main page must be usable again: Download is enabled and the
            // progress bar is hidden.
            session.WaitUntil(() => session.IsEnabled("Download") && !viewModel.ProgressVisible, "Still busy");

            // An unreachable service is reported, and the main page stays usable.
            session.StopServer();
            session.Tap("Check for updates");
            Assert.Equal("Error", session.Alert("").Title);
            session.WaitUntil(() => session.IsEnabled("Download"), "The failed check left the main page busy");
        }
    }
}
