/*
 * Drives the drawings page through a Session after a download. It checks that the text filter and
 * the two pickers narrow the drawing list, and that Show hands the selected drawing's file to the
 * phone tools only when that file exists. The list is read through the view model on the main
 * thread, so each check sees exactly what the page binds to.
 */
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace CMSMobile.Tests
{
    /// <summary>
    /// Drawings.
    /// </summary>
    public class DrawingTests
    {
        [Fact]
        public void DrawingsFilterAndShowTheirFiles()
        {
            using var session = new Session();
            session.Download();
            session.Tap("Drawings");
            session.WaitForPage<DrawingsView>();
            var list = session.ViewModel<DrawingsViewModel>();
            // Reads the numbers on the main thread on every call, so each assert sees the list as
            // the last filter left it.
            string[] Shown() => session.OnMain(() => list.Drawings.Select(x => x.Number).ToArray());
            Assert.Equal(new[] { "A-101", "S-201" }, Shown());

            session.Type(0, "SECTION");
            Assert.Equal(new[] { "S-201" }, Shown());
            // Clears the text filter, so from here on only the pickers narrow the list.
            session.Type(0, "");
            // The pickers are filled with texts by the page itself.
            var pickers = session.All<Picker>();
            // Selects an entry by its text; IndexOf returns -1 for a text the picker does not
            // hold, and that index leaves the picker with no selection.
            void Pick(int index, string text) => session.OnMain(() => pickers[index].SelectedIndex = pickers[index].Items.IndexOf(text));
            Pick(0, "Floor plan");
            Assert.Equal(new[] { "A-101" }, Shown());
            Pick(1, "Structure");
            // Both pickers together match no drawing, so the filters combine rather than replace
            // each other.
            Assert.Empty(Shown());
            Pick(0, "(None)");
            // With the first picker back on none, only the second picker's choice still applies.
            Assert.Equal(new[] { "S-201" }, Shown());
            Pick(1, "(None)");

            var plan = session.Data.Drawings.Single(x => x.Number == "A-101");
            session.Select(plan);
            session.Tap("Show");
            Assert.Equal(new[] { Settings.FilePath + plan.FileName }, session.Phone.Tools.OpenedFiles);

            var section = session.Data.Drawings.Single(x => x.Number == "S-201");
            // Deleting the file sends Show down its not-found path, and the count of opened files
            // staying at one shows that nothing more was opened.
            File.Delete(Settings.FilePath + section.FileName);
            session.Select(section);
            session.Tap("Show");
            session.Alert("The file was not found.").Answer(false);
            Assert.Single(session.Phone.Tools.OpenedFiles);
        }
    }
}
