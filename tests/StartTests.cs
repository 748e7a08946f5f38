/*
 * Starts a session with the start-up message not yet seen. Declining the welcome alert leads to
 * the main page with no project loaded. There the general buttons are enabled and every project
 * button is disabled. After a restart the welcome alert does not come again.
 */
using Xunit;

namespace CMSMobile.Tests
{
    /// <summary>
    /// The start.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void FirstStartShowsTheMessageOnceAndEnablesTheGeneralButtons()
        {
            using var session = new Session(firstStart: true);
            session.Answer("Welcome", false);
            var main = session.WaitForPage<MainView>();
            Assert.Equal("(No project loaded)", ((MainViewModel)main.BindingContext).ProjectName);
            foreach (var text in new[] { "Download", "Settings", "Info", "Exit" })
            {
                Assert.True(session.IsEnabled(text), text);
            }
            foreach (var text in new[] { "Upload", "Daily reports", "Deficiencies", "Photos", "Drawings", "QC lists", "Addresses", "Project options" })
            {
                Assert.False(session.IsEnabled(text), text);
            }

            session.Restart();
            session.WaitForPage<MainView>();
            // A one-second wait is enough here, because only the absence of any alert is checked.
            Assert.Null(session.Phone.WaitForAlert(System.TimeSpan.FromSeconds(1)));
        }
    }
}
