// Stand-in for the Plugin.Media package (Xam.Plugin.Media): CrossMedia.Current with Initialize, the
// camera/picker capability flags, TakePhotoAsync and PickPhotoAsync returning a MediaFile. There is no
// camera or gallery here: the person at the phone stand-in names a real picture file, which the host
// puts in CrossMedia.NextPicturePath; the next take or pick uses it once. With none named the call
// returns null, as when the user cancels.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    public class StoreCameraMediaOptions
    {
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
    }

    public class PickMediaOptions
    {
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// A new read stream over the file on each call; the caller disposes it.
        /// </summary>
        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        public void Dispose()
        {
        }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static readonly Lazy<IMedia> implementation = new Lazy<IMedia>(() => new NamedFileMedia());

        public static IMedia Current
        {
            get { return implementation.Value; }
        }

        /// <summary>
        /// The picture the person at the phone names for the next take or pick; taken and cleared
        /// by that call.
        /// </summary>
        public static string NextPicturePath { get; set; }

        internal static string TakeNextPicturePath()
        {
            string path = NextPicturePath;
            NextPicturePath = null;
            return path;
        }
    }

    class NamedFileMedia : IMedia
    {
        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public bool IsCameraAvailable
        {
            get { return true; }
        }

        public bool IsTakePhotoSupported
        {
            get { return true; }
        }

        public bool IsPickPhotoSupported
        {
            get { return true; }
        }

        /// <summary>
        /// The camera stores its photo in the app's own Pictures folder under options.Name (as the
        /// plugin does); here the photo is a copy of the named picture.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            string source = CrossMedia.TakeNextPicturePath();
            if (source == null)
            {
                return Task.FromResult<MediaFile>(null);
            }

            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "MobileApp", "Pictures");
            string name = string.IsNullOrEmpty(options?.Name) ? Path.GetFileName(source) : options.Name;
            Directory.CreateDirectory(folder);
            string target = Path.Combine(folder, name);
            File.Copy(source, target, true);
            return Task.FromResult(new MediaFile(target));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            string source = CrossMedia.TakeNextPicturePath();
            if (source == null)
            {
                return Task.FromResult<MediaFile>(null);
            }
            return Task.FromResult(new MediaFile(source));
        }
    }
}
