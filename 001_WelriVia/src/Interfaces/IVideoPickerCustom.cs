/*
 * Platform contract for picking a video file, returning a string asynchronously.
 */
namespace WelriVia.Interfaces
{
    public interface IVideoPickerCustom
    {
        System.Threading.Tasks.Task<string> GetVideoFileAsync();
    }
}
