// Stands in for the phone platform's device services the app takes from DependencyService
// (IDirectoryIO: the phone's storage, on a folder of this machine, and handing documents to other
// apps; IInfoService: the app's version and the device), and for the messages the phone sends the
// app (a file opened with the app, pictures picked in the photo picker).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IxbeLio.Common;
using Xamarin.Forms;

namespace PhoneStandIn
{
    sealed class HostDirectoryIO : IDirectoryIO
    {
        readonly PhoneHost host;
        readonly string root;

        public HostDirectoryIO(PhoneHost host, string root)
        {
            this.host = host;
            this.root = root;
        }

        string Folder(string name)
        {
            string path = Path.Combine(root, name ?? "");
            Directory.CreateDirectory(path);
            return path;
        }

        static string SafeName(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name;
        }

        public List<string> GetFilesInDirectory(string FolderName) => Directory.GetFiles(Folder(FolderName)).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();

        public void CreateDirectory(string FolderName) => Folder(FolderName);

        public string GetFileInformation(string FullFilePath)
        {
            var info = new FileInfo(FullFilePath);
            return "Name: " + info.Name + Environment.NewLine
                + "Size: " + info.Length + " bytes" + Environment.NewLine
                + "Modified: " + info.LastWriteTime.ToString("yyyy-MM-dd HH:mm");
        }

        public bool DeleteFile(string FullFilePath)
        {
            if (!File.Exists(FullFilePath))
                return false;
            File.Delete(FullFilePath);
            return true;
        }

        public string GetMyDocumentsDirectory => Folder("Documents");

        public void SaveAndOpenDocument(string DocNameWithExt, Stream FileAsStream)
        {
            OpenDocument(SaveFileToDirectory(FileAsStream, "Documents", DocNameWithExt));
        }

        public Stream GetFileStream(string FilePath) => new MemoryStream(File.ReadAllBytes(FilePath));

        /// <summary>
        /// No other app gets the document here: the host only reports its path and size as a
        /// notice, whereas the phone hands the file to an app that can open it.
        /// </summary>
        public void OpenDocument(string FilePath)
        {
            host.Notice("opened in another app: " + FilePath + " (" + new FileInfo(FilePath).Length + " bytes)");
        }

        public string SaveFileToDirectory(Stream FileAsStream, string FolderName, string FileName)
        {
            string path = Path.Combine(Folder(FolderName), SafeName(FileName));
            using (var file = File.Create(path))
                FileAsStream.CopyTo(file);
            return path;
        }

        public void GetPhotosList() => host.OpenPhotoPicker(this);

        public Stream GetFileFromAsset(string iOSAssetPath) => GetFileStream(iOSAssetPath);

        public string GetFileNameFromAsset(string iOSAssetPath) => Path.GetFileName(iOSAssetPath);
    }

    sealed class HostInfoService : IInfoService
    {
        public string DeviceId => "phone-stand-in-" + Environment.MachineName;

        public string PackageName => typeof(IInfoService).Assembly.GetName().Name;

        public string AppVersionName
        {
            get
            {
                var version = typeof(IInfoService).Assembly.GetName().Version;
                return version.Major + "." + version.Minor + "." + Math.Max(0, version.Build);
            }
        }

        public long AppVersionCode
        {
            get
            {
                var version = typeof(IInfoService).Assembly.GetName().Version;
                return version.Major * 10000L + version.Minor * 100L + Math.Max(0, version.Build);
            }
        }

        public double DeviceScreenWidth => Device.Info.PixelScreenSize.Width;

        public double DeviceScreenHeight => Device.Info.PixelScreenSize.Height;

        public string ClipBoardText { get; set; } = "";
    }

    public sealed partial class PhoneHost
    {
        void RegisterDeviceServices()
        {
            DependencyService.RegisterSingleton<IDirectoryIO>(new HostDirectoryIO(this, DeviceFolder));
            DependencyService.RegisterSingleton<IInfoService>(new HostInfoService());
        }

        /// <summary>The phone's photo picker, open until the person names pictures or cancels.</summary>
        internal void OpenPhotoPicker(IDirectoryIO sender)
        {
            loop.Enqueue(() =>
            {
                var dialog = new Dialog { Kind = "photo picker", Title = "choose pictures", TakesText = true, Hint = "answer with: photos PATH [PATH...] | cancel" };
                dialog.Text = text => SendPhotos(sender, Words(text));
                dialog.Cancel = () => SendPhotos(sender, new List<string>());
                dialogs.Add(dialog);
            });
        }

        static void SendPhotos(IDirectoryIO sender, List<string> paths)
        {
            MessagingCenter.Send<IDirectoryIO, List<string>>(sender, "ImportMultiplePhotos", paths.Select(FullPath).ToList());
        }

        string Photos(string line)
        {
            var dialog = dialogs.FirstOrDefault(d => d.Kind == "photo picker");
            if (dialog == null)
                return "the photo picker is not open";
            var missing = Words(line).Select(FullPath).Where(p => !File.Exists(p)).ToList();
            if (missing.Count > 0)
                return "no file " + string.Join(", ", missing);
            dialogs.Remove(dialog);
            dialog.Text(line);
            return "";
        }

        /// <summary>
        /// Opens a file with the app, as another app on the phone would: the file goes to the app in
        /// the HandleIncommingDroidFile message, with the cabinet and document IDs read from the
        /// {Title}CID{cabinet}DID{document}.{ext} name the app gives the files it checks out.
        /// </summary>
        string OpenWithApp(string path)
        {
            if (!File.Exists(path))
                return "no file " + path;
            var match = Regex.Match(Path.GetFileNameWithoutExtension(path), @"CID(\d+)DID(\d+)$");
            var file = new IxbeLio.ViewModels.HandleIncomingFileModel
            {
                FilePathFull = path,
                CabinetID = match.Success ? int.Parse(match.Groups[1].Value) : 0,
                DocumentID = match.Success ? int.Parse(match.Groups[2].Value) : 0,
                FileStream = new MemoryStream(File.ReadAllBytes(path))
            };
            MessagingCenter.Send(file, "HandleIncommingDroidFile");
            return match.Success ? "" : "(the file name carries no CID..DID.. document IDs)";
        }
    }
}
