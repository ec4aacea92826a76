using System;
using System.Collections.Generic;
using System.IO;

namespace IxbeLio.Common
{
    /// <summary>
    /// Platform file handling; each platform supplies its own implementation behind this contract.
    /// </summary>
    public interface IDirectoryIO
    {      
        /**
         * Returns List of all files in directory with its extention
         */
        List<string> GetFilesInDirectory(string FolderName);

        /**
         * Creates a new directory at path specified as parameter
         */
        void CreateDirectory(string FolderName);

        /**
         * Returns single string of file info
         */
        string GetFileInformation(string FullFilePath);

        /**
         * Deletes a file at directory path
         */
        bool DeleteFile(String FullFilePath);

        /**
         * Returns the My Documents folder based on platform
         */
        string GetMyDocumentsDirectory
        {
            // Read-only; the path depends on the platform, so build file paths from it rather than
            // hard-coding one.
            get;
        }

        /**
         * Saves file as DocNameWithExt at Document folder
         * Once file is saved, this method will launch file with
         * default application on the device
         */
        void SaveAndOpenDocument(string DocNameWithExt, Stream FileAsStream);

        /**
         * Get the File information of file on specified path
         * as System.IO.Stream
         */
        Stream GetFileStream(string FilePath);

        /**
         * This method launches the file at the specified path
         * with default device application
         */
        void OpenDocument(string FilePath);

        /**
         * Saves the stream as FileName in FolderName
         */
        string SaveFileToDirectory(Stream FileAsStream, string FolderName, string FileName);

        /// <summary>
        /// Returns nothing, so any photo list must be delivered by the implementation itself.
        /// </summary>
        void GetPhotosList();

        /// <summary>
        /// Read a Stream from an asset located in the iOS APP bundle
        /// </summary>
        Stream GetFileFromAsset(string iOSAssetPath);

        /// <summary>
        /// Get Name of File from specified Asset
        /// </summary>
        string GetFileNameFromAsset(string iOSAssetPath);
    }
}
