// Stand-in for the Xam.Plugin.FilePicker package (not served here): the picker hands over the file named in NextFilePath.
using System.IO;
using System.Threading.Tasks;

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static FilePickerImplementation Current { get; } = new FilePickerImplementation();
    }

    public class FilePickerImplementation
    {
        /// <summary>
        /// The file the next pick is; null means the user cancels. Used once.
        /// </summary>
        public string NextFilePath { get; set; }

        public Task<FileData> PickFile()
        {
            var path = NextFilePath;
            NextFilePath = null;
            return Task.FromResult(path == null ? null : new FileData(path));
        }
    }

    public class FileData
    {
        private readonly string _path;

        public FileData(string path)
        {
            _path = path;
        }

        public string FileName => Path.GetFileName(_path);

        public Stream GetStream() => File.OpenRead(_path);
    }
}
