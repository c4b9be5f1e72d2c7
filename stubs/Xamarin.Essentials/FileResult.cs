// Plain stand-in of the device side of Xamarin.Essentials: the picked file, read from disk.
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FileBase
    {
        public FileBase(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public string FileName => Path.GetFileName(FullPath);

        public string ContentType
        {
            get
            {
                // Here the type comes only from this fixed list, with anything else given
                // application/octet-stream, whereas Xamarin.Essentials asks the platform.
                switch (Path.GetExtension(FullPath).ToLowerInvariant())
                {
                    case ".jpg":
                    case ".jpeg": return "image/jpeg";
                    case ".png": return "image/png";
                    case ".gif": return "image/gif";
                    case ".mp4":
                    case ".m4v": return "video/mp4";
                    case ".mov": return "video/quicktime";
                    case ".mp3": return "audio/mpeg";
                    case ".m4a": return "audio/mp4";
                    case ".wav": return "audio/wav";
                    case ".aac": return "audio/aac";
                    default: return "application/octet-stream";
                }
            }
        }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath)
            : base(fullPath)
        {
        }
    }
}
