// Plain stand-in of the device side of Xamarin.Essentials: MediaPicker. There is no gallery: each
// pick hands back the next path queued by a test or the person trying the app.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class MediaPicker
    {
        // One file path per pick; an empty queue means the pick is cancelled (null).
        public static Queue<string> Queued { get; } = new Queue<string>();

        public static Task<FileResult> PickVideoAsync(MediaPickerOptions options = null)
        {
            string path = null;
            lock (Queued)
            {
                if (Queued.Count > 0)
                    path = Queued.Dequeue();
            }
            return Task.FromResult(path == null ? null : new FileResult(path));
        }
    }

    public class MediaPickerOptions
    {
    }
}
