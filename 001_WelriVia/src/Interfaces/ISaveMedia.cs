/*
 * Platform contract for saving picked photo, video and audio streams, and clearing saved media.
 */
using System.IO;

namespace WelriVia.Interfaces
{
    public interface ISaveMedia
    {
        string SavePickedPhoto(Stream file, string fileName);

        string SavePickedVideo(Stream file, string fileName);

        string SavePickedAudio(Stream file, string fileName);

        void RemoveAllMedia();
    }
}
