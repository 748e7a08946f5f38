/*
 * Types five values into the settings page, then restarts the app on a new phone over the same
 * data folder and checks that the page shows the same values. It then checks that clearing the
 * cache empties the phone's temp folder of both files and subfolders.
 */
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace CMSMobile.Tests
{
    /// <summary>
    /// Settings.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void SettingsAreKeptAcrossARestartAndClearCacheEmptiesTheTempFolder()
        {
            using var session = new Session();
            session.Tap("Settings");
            session.WaitForPage<SettingsView>();
            // The values are typed by entry index, so their order must follow the XAML order of
            // the entries, which is the order they are read back in after the restart.
            var values = new[] { "site-user", "secret", "phone-7", "cms.example", "8443" };
            for (int i = 0; i < values.Length; i++)
            {
                session.Type(i, values[i]);
            }
            session.Tap("OK");
            session.WaitForPage<MainView>();

            session.Restart();
            session.WaitForPage<MainView>();
            session.Tap("Settings");
            session.WaitForPage<SettingsView>();
            var entries = session.All<Entry>();
            Assert.Equal(values, session.OnMain(() => entries.Select(x => x.Text).ToArray()));

            var temp = session.Phone.Tools.TempPath;
            File.WriteAllText(Path.Combine(temp, "cached.jpg"), "x");
            // Both a file and a subfolder are put in place, so the empty check covers each kind of
            // entry.
            Directory.CreateDirectory(Path.Combine(temp, "drawings"));
            session.Tap("Clear cache");
            session.Answer("The cache has been cleared.", true);
            Assert.Empty(Directory.GetFileSystemEntries(temp));
        }
    }
}
