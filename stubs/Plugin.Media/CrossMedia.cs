// Stand-in for the Xam.Plugin.Media package (not served here): camera and gallery hand over the file named in NextPhotoPath / NextPickPath.
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }
}

namespace Plugin.Media.Abstractions
{
    public class MediaImplementation
    {
        /// <summary>
        /// The file the next photo taken is; null means the user cancels. Used once.
        /// </summary>
        public string NextPhotoPath { get; set; }

        /// <summary>
        /// The file the next gallery pick is; null means the user cancels. Used once.
        /// </summary>
        public string NextPickPath { get; set; }

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var path = NextPhotoPath;
            NextPhotoPath = null;
            return Task.FromResult(path == null ? null : new MediaFile(path));
        }

        public Task<MediaFile> PickPhotoAsync()
        {
            var path = NextPickPath;
            NextPickPath = null;
            return Task.FromResult(path == null ? null : new MediaFile(path));
        }
    }

    public class StoreCameraMediaOptions
    {
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }
}
