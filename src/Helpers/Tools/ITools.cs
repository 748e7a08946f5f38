using System;

namespace CMSMobile.Helpers.Tools
{
    /// <summary>
    /// The device services that the platform project hands in through Globals.Instance.Tools.
    /// </summary>
    public interface ITools
    {
        /// <summary>
        /// Full path of the local SQLite database file
        /// </summary>
        string DBPath { get; }

        /// <summary>
        /// Folder of the photo and drawing files, ending in a directory separator
        /// </summary>
        string FilePath { get; }

        void ClearTempPath();

        void CloseApp();

        void CopyFile(string source, string destination);

        void DeleteFile(string fileName);

        bool FileExists(string fileName);

        byte[] LoadFile(string fileName);

        void OpenExternalFile(string fileName);

        void ShowWebsite(string url);

        void WriteEmail(string address);

        string GetVersion();

        string ToShortDateString(DateTime date);

        /// <summary>
        /// Takes a picture and hands its file to addPhoto, which returns the new photo's ID.
        /// </summary>
        void GetPhoto(Func<string, int> addPhoto);

        /// <summary>
        /// Shows the item's photos; each picture taken there is handed to addPhoto and the
        /// returned photo ID is linked to the item.
        /// </summary>
        void ShowItemPhotos(IHasPhotosItem item, Func<string, int> addPhoto);
    }
}
