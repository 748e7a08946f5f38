using System.IO;
using System.Linq;
using Xunit;

namespace CMSMobile.Tests
{
    /// <summary>
    /// Job 5: download.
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
            Assert.All(data.Photos, photo => Assert.True(File.Exists(Settings.FilePath + photo.GUID)));
            Assert.True(session.IsEnabled("Daily reports"));
        }
    }
}
