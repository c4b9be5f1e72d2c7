// Plain stand-in of the device side of Xamarin.Essentials: FilePicker. There is no picker screen:
// each pick hands back the next list of paths queued by a test or the person trying the app.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FilePicker
    {
        // One list of file paths per pick; an empty queue means the pick is cancelled (null).
        public static Queue<List<string>> Queued { get; } = new Queue<List<string>>();

        public static Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null)
        {
            List<string> paths = null;
            lock (Queued)
            {
                if (Queued.Count > 0)
                    paths = Queued.Dequeue();
            }
            if (paths == null)
                return Task.FromResult<IEnumerable<FileResult>>(null);
            return Task.FromResult<IEnumerable<FileResult>>(paths.Select(p => new FileResult(p)).ToList());
        }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }

        public FilePickerFileType FileTypes { get; set; }
    }

    public class FilePickerFileType
    {
        readonly IDictionary<DevicePlatform, IEnumerable<string>> fileTypes;

        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes)
        {
            this.fileTypes = fileTypes;
        }
    }
}
