// Stand-in for the device's gallery picker (Xam.Plugin.Media): no gallery exists here, so a pick
// hands back the files that a test or the person trying the app queued; nothing queued = cancelled.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new GalleryPicker();
    }

    public class GalleryPicker : IMedia
    {
        /// <summary>Paths the next pick returns, one queued list per pick.</summary>
        public static Queue<List<string>> Queued { get; } = new Queue<List<string>>();

        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<List<MediaFile>> PickPhotosAsync(PickMediaOptions options = null)
        {
            if (Queued.Count == 0)
                return Task.FromResult<List<MediaFile>>(null);
            var files = Queued.Dequeue().ConvertAll(path => new MediaFile(path));
            return Task.FromResult(files);
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsPickPhotoSupported { get; }
        Task<bool> Initialize();
        Task<List<MediaFile>> PickPhotosAsync(PickMediaOptions options = null);
    }

    public enum PhotoSize { Small, Medium, Large, Full }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; } = 100;
    }

    public class MediaFile
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
    }
}
