/*
 * Exercises the photos page after a download. The text filter and the two pickers narrow the list.
 * Add takes a picture file from the phone tools and stores it in the app's file folder as a new
 * photo, Edit changes a photo's fields on the photo page, and Remove deletes both the photo and
 * its file. The upload counts at the end check that each of these changes is marked for sending.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace CMSMobile.Tests
{
    /// <summary>
    /// Photos.
    /// </summary>
    public class PhotoTests
    {
        /// <summary>
        /// The picture bytes that WritePicture writes, compared later with the file the app stores
        /// for an added photo.
        /// </summary>
        private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAgAAAAICAIAAABLbSncAAAAEUlEQVR4nGM4YaOBFTEMLQkAdntLARs7+acAAAAASUVORK5CYII=");

        /// <summary>
        /// Writes a picture file as the camera would leave it, outside the app's file folder.
        /// </summary>
        internal static string WritePicture(Session session)
        {
            // A new GUID in each file name keeps the pictures from separate calls apart.
            var file = Path.Combine(session.DataFolder, "camera-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(file, Png);
            return file;
        }

        [Fact]
        public void PhotosFilterAddEditAndRemove()
        {
            using var session = new Session();
            session.Download();
            session.Tap("Photos");
            session.WaitForPage<PhotosView>();
            var list = session.ViewModel<PhotosViewModel>();
            string[] Shown() => session.OnMain(() => list.Photos.Select(x => x.Headline).ToArray());
            Assert.Equal(new[] { "Slab formwork", "Wall crack", "Reinforcement" }, Shown());

            session.Type(0, "crack");
            Assert.Equal(new[] { "Wall crack" }, Shown());
            session.Type(0, "");
            session.Pick(0, "Anna Miller");
            Assert.Equal(new[] { "Slab formwork", "Reinforcement" }, Shown());
            session.Pick(1, "Building A / Basement");
            Assert.Empty(Shown());
            session.Pick(0, "(None)");
            Assert.Equal(new[] { "Wall crack" }, Shown());
            session.Pick(1, "(None)");

            // The camera returns this file as its next picture, so Add needs no real camera.
            session.Phone.Tools.NextPicture = WritePicture(session);
            session.Tap("Add");
            var added = session.OnMain(() => list.SelectedPhoto);
            Assert.Equal(ObjectState.Added, added.ObjectState);
            // The app stores the picture in its file folder under the photo's GUID, with the same
            // bytes.
            Assert.Equal(Png, File.ReadAllBytes(Settings.FilePath + added.GUID));
            Assert.Contains(added, session.Data.Photos);

            var slab = session.Data.Photos.Single(x => x.Headline == "Slab formwork");
            session.Select(slab);
            session.Tap("Edit");
            session.WaitForPage<PhotoView>();
            var image = session.OnMain(() => session.All<Image>()[0].Source) as FileImageSource;
            // The photo page shows the stored file of the selected photo.
            Assert.Equal(Settings.FilePath + slab.GUID, image?.File);
            session.Pick(0, "Outdoor works");
            session.Type(0, "Axis C");
            session.OnMain(() => session.All<Editor>()[0].Text = "Formwork ready");
            session.Pick(1, "Jonas Stone");
            // The taken date is cleared through the view model's command, so PhotoTaken ends up
            // null.
            DeficiencyTests.TapCommand(session, session.ViewModel<PhotoViewModel>().ClearPhotoTakenCommand);
            // Checked before OK, because the editor writes into the photo object as soon as each
            // control changes; 5 and 4 are the IDs of the section and the person picked above.
            Assert.Equal((5, "Axis C", "Formwork ready", 4, (DateTime?)null), (slab.WBSItemID, slab.Location, slab.Headline, slab.PhotoTakenByID, slab.PhotoTaken));
            session.Tap("OK");
            session.WaitForPage<PhotosView>();

            var reinforcement = session.Data.Photos.Single(x => x.Headline == "Reinforcement");
            session.Select(reinforcement);
            session.Tap("Remove");
            session.Answer("remove this photo", true);
            session.WaitUntil(() => !list.Photos.Contains(reinforcement), "The photo stayed in the list");
            // Removing the photo deletes its file as well.
            Assert.False(File.Exists(Settings.FilePath + reinforcement.GUID));

            var upload = DeficiencyTests.UploadCounts(session);
            // One added, one modified and one deleted: the new photo, the edited one and the
            // removed one.
            Assert.Equal((1, 1, 1), (upload.PhotosAdded, upload.PhotosModified, upload.PhotosDeleted));
        }
    }
}
