// Stands in for the ITools that the phone's platform project hands in through
// Globals.Instance.Tools: files are real, in a data folder (database, Files/ for photos and
// drawings, Temp/); what would leave the app (closing it, opening a file or website, writing an
// e-mail) is recorded; the camera hands over the picture file set in NextPicture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CMSMobile;
using CMSMobile.Helpers.Tools;

namespace StandIn
{
    public sealed class PhoneTools : ITools
    {
        readonly TaskCompletionSource<bool> closed =
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        readonly List<string> openedFiles = new List<string>();
        readonly List<string> websites = new List<string>();
        readonly List<string> emails = new List<string>();
        string nextPicture;

        public PhoneTools(string dataFolder)
        {
            DBPath = Path.Combine(dataFolder, "CMSMobile.db3");
            FilePath = Path.Combine(dataFolder, "Files") + Path.DirectorySeparatorChar;
            TempPath = Path.Combine(dataFolder, "Temp") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(FilePath);
            Directory.CreateDirectory(TempPath);
            Version = typeof(Globals).Assembly.GetName().Version.ToString();
        }

        public string DBPath { get; }

        public string FilePath { get; }

        /// <summary>
        /// The app's cache folder, emptied by ClearTempPath.
        /// </summary>
        public string TempPath { get; }

        /// <summary>
        /// The installed app's version, as GetVersion gives it.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// The picture file the camera hands over when the next picture is taken; it is used once.
        /// With none set, taking a picture is cancelled.
        /// </summary>
        public string NextPicture
        {
            get => Volatile.Read(ref nextPicture);
            set => Volatile.Write(ref nextPicture, value);
        }

        /// <summary>
        /// Completes when the app asks to be closed.
        /// </summary>
        public Task Closed => closed.Task;

        public IReadOnlyList<string> OpenedFiles => Snapshot(openedFiles);

        public IReadOnlyList<string> Websites => Snapshot(websites);

        public IReadOnlyList<string> Emails => Snapshot(emails);

        public void ClearTempPath()
        {
            var temp = new DirectoryInfo(TempPath);
            foreach (var file in temp.GetFiles()) file.Delete();
            foreach (var folder in temp.GetDirectories()) folder.Delete(true);
        }

        public void CloseApp() => closed.TrySetResult(true);

        public void CopyFile(string source, string destination) => File.Copy(source, destination, true);

        public void DeleteFile(string fileName)
        {
            if (File.Exists(fileName)) File.Delete(fileName);
        }

        public bool FileExists(string fileName) => File.Exists(fileName);

        public byte[] LoadFile(string fileName) => File.ReadAllBytes(fileName);

        public void OpenExternalFile(string fileName) => Record(openedFiles, fileName);

        public void ShowWebsite(string url) => Record(websites, url);

        public void WriteEmail(string address) => Record(emails, address);

        public string GetVersion() => Version;

        public string ToShortDateString(DateTime date) => date.ToString("d", CultureInfo.CurrentCulture);

        public void GetPhoto(Func<string, int> addPhoto)
        {
            var picture = TakePicture();
            if (picture != null) addPhoto(picture);
        }

        public void ShowItemPhotos(IHasPhotosItem item, Func<string, int> addPhoto)
        {
            var picture = TakePicture();
            if (picture != null) item.Photos.Add(addPhoto(picture));
        }

        string TakePicture()
        {
            var picture = Interlocked.Exchange(ref nextPicture, null);
            if (picture != null && !File.Exists(picture))
                throw new FileNotFoundException("The camera's picture file does not exist.", picture);
            return picture;
        }

        static void Record(List<string> list, string value)
        {
            lock (list) list.Add(value);
        }

        static IReadOnlyList<string> Snapshot(List<string> list)
        {
            lock (list) return list.ToArray();
        }
    }
}
