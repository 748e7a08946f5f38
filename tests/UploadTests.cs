using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;

namespace CMSMobile.Tests
{
    /// <summary>
    /// Upload.
    /// </summary>
    public class UploadTests
    {
        [Fact]
        public void UploadSendsTheChangesWithNewPhotoFilesAndServerIDs()
        {
            using var session = new Session();
            session.Download();
            var data = session.Data;
            var picture = Path.Combine(session.DataFolder, "camera.jpg");
            File.WriteAllBytes(picture, new byte[] { 1, 2, 3, 4, 5 });
            Photo photo = null;
            WBSItem wbsItem = null;
            WorkItem workItem = null;
            // What the editors do: a new WBS item on a new work item and a QC item, a new photo
            // linked to a report, a report changed, one removed, a WBS item removed, a deficiency
            // changed.
            session.OnMain(() =>
            {
                // The new WBS item is placed under item 3, and the server's WBS list is later
                // checked to show 3 as its parent.
                wbsItem = data.AddWBSItem(data.FindWBSItem(3));
                wbsItem.Name = "Staircase";
                workItem = data.AddWorkItem(1, null);
                workItem.Description = "Stair formwork";
                workItem.WBSItem = wbsItem;
                // An existing QC item is pointed at the new WBS item, so its server copy must end
                // up with the ID the server gave that item. The second upload checks this through
                // WBSItemID.
                data.QCLists[0].QCItems[0].WBSItem = wbsItem;
                // Each change is followed by setting ObjectState by hand, as the model is edited
                // directly here, so that the upload counts include it.
                data.QCLists[0].QCItems[0].ObjectState = ObjectState.Modified;
                photo = data.AddPhotoFromFile(picture, null);
                photo.Headline = "Stairs";
                data.DailyReports[0].Photos.Add(photo.ID);
                data.DailyReports[0].ObjectState = ObjectState.Modified;
                data.DeleteDailyReport(2);
                data.DeleteWBSItem(5);
                data.DailyReports[2].Comments = "Site set up.";
                data.DailyReports[2].ObjectState = ObjectState.Modified;
                data.Deficiencies[0].Description = "Crack sealed";
                data.Deficiencies[0].ObjectState = ObjectState.Modified;
            });

            session.Tap("Upload");
            session.WaitForPage<UploadView>();
            var upload = session.ViewModel<UploadViewModel>();
            // The tuple checks all five counts at once: two reports modified, one deleted, one
            // photo added and one deficiency changed.
            Assert.Equal((1, 2, 1, 1, 1), (upload.DailyReportsAdded, upload.DailyReportsModified, upload.DailyReportsDeleted, upload.PhotosAdded, upload.DeficienciesModified));
            bool busyWhenSent = false;
            // The busy state is recorded at the moment the photo count changes during sending, so
            // it shows whether the page was busy while the photo went out.
            upload.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(upload.PhotosAdded)) busyWhenSent = upload.IsBusy; };
            session.Tap("Upload");
            // Sending counts as finished only when every count has fallen to zero and OK is
            // enabled again.
            session.WaitUntil(() => upload.DailyReportsAdded + upload.DailyReportsModified + upload.DailyReportsDeleted + upload.PhotosAdded + upload.DeficienciesModified == 0 && session.IsEnabled("OK"), "Not everything was sent");
            Assert.Empty(session.Phone.Alerts);
            // Upload and OK stay disabled until the changes are sent.
            Assert.True(busyWhenSent);

            // After the upload, the new WBS item and the photo carry IDs above zero. The work item
            // and the report refer to those same IDs.
            Assert.True(wbsItem.ID > 0 && photo.ID > 0);
            Assert.Equal(wbsItem.ID, workItem.WBSItemID);
            Assert.Contains(photo.ID, data.DailyReports[0].Photos);
            Assert.True(File.Exists(Settings.FilePath + photo.GUID));
            var reports = session.Server("dailyreports/dailyreports");
            // Report 2 was deleted, so only 1 and 3 remain on the server.
            Assert.Equal(new[] { 1, 3 }, reports.Select(x => (int)x["ID"]));
            Assert.Contains(photo.ID, reports[0]["Photos"].AsArray().Select(x => (int)x));
            Assert.Contains(reports[0]["WorkItems"].AsArray(), x => (int?)x["WBSItemID"] == wbsItem.ID && (string)x["Description"] == "Stair formwork");
            Assert.Equal("Site set up.", (string)reports[1]["Comments"]);
            Assert.Equal("Crack sealed", (string)session.Server("deficiencies/deficiencies")[0]["Description"]);
            var wbsItems = session.Server("project/wbsitems").Select(x => ((int)x["ID"], (int?)x["ParentID"])).ToList();
            Assert.Contains((wbsItem.ID, 3), wbsItems);
            Assert.DoesNotContain(wbsItems, x => x.Item1 == 5);
            using var http = session.Http;
            // The photo is fetched from the server by its GUID and must match the five bytes
            // written as the camera picture.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, http.GetByteArrayAsync($"api/photos/downloadphoto/{photo.GUID}").Result);

            // A QC item changed on its own is sent as well.
            session.OnMain(() =>
            {
                data.QCLists[0].QCItems[1].Comments = "Axis D re-checked";
                data.QCLists[0].QCItems[1].ObjectState = ObjectState.Modified;
            });
            session.Tap("Upload");
            // Only a QC item changed since the first upload, so waiting on the QC list count alone
            // is enough.
            session.WaitUntil(() => upload.QCListsModified == 0, "The QC item was not sent");
            var qcItems = session.Server("qc/qclists")[0]["QCItems"].AsArray();
            Assert.Equal(wbsItem.ID, (int?)qcItems[0]["WBSItemID"]);
            Assert.Equal("Axis D re-checked", (string)qcItems[1]["Comments"]);
            Assert.Empty(session.Phone.Alerts);
        }

        [Fact]
        public void FailuresAreGatheredIntoOneMessageAndASavedProjectUploadsAfterARestart()
        {
            using var session = new Session();
            session.Download();
            session.OnMain(() =>
            {
                session.Data.DailyReports[0].Comments = "Changed";
                session.Data.DailyReports[0].ObjectState = ObjectState.Modified;
                foreach (var deficiency in session.Data.Deficiencies)
                {
                    deficiency.Description += " {checked}";
                    deficiency.ObjectState = ObjectState.Modified;
                }
            });
            // The edits reach the upload only through the saved project, since the app is exited
            // with saving and the project is loaded again after the restart.
            session.ExitAndReload();
            // Meanwhile the report and the first deficiency were removed on the server.
            using (var http = session.Http)
            {
                // Removing report 1 and deficiency 1 on the server makes their upload fail later
                // with Not Found.
                Assert.Equal(202, (int)http.DeleteAsync("api/dailyreports/dailyreport/1").Result.StatusCode);
                Assert.Equal(202, (int)http.DeleteAsync("api/deficiencies/deficiency/1").Result.StatusCode);
            }

            session.Tap("Upload");
            session.WaitForPage<UploadView>();
            var upload = session.ViewModel<UploadViewModel>();
            // Both deficiencies still count as modified, even though the first no longer exists on
            // the server.
            Assert.Equal((1, 2), (upload.DailyReportsModified, upload.DeficienciesModified));
            session.Tap("Upload");
            var message = session.Alert("cannot be updated").Message;
            // Each failure is a line of the same alert, so exactly two lines name Not Found: one
            // for the report and one for the first deficiency.
            Assert.Equal(2, message.Split(Environment.NewLine).Count(x => x.Contains("cannot be updated") && x.Contains("Not Found")));
            // The second deficiency is still sent after the failures. The failed deficiency and
            // the failed report stay counted.
            session.WaitUntil(() => upload.DeficienciesModified == 1, "The second deficiency was not sent");
            Assert.Equal(1, upload.DailyReportsModified);
            // The failures lead to this one alert only.
            Assert.Null(session.Phone.WaitForAlert(TimeSpan.FromSeconds(1)));
            // The description of deficiency 2 on the server carries the change made before the
            // restart.
            Assert.EndsWith("{checked}", (string)session.Server("deficiencies/deficiencies").Single(x => (int)x["ID"] == 2)["Description"]);
        }
    }
}
