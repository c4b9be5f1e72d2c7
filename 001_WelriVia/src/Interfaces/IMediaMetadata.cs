/*
 * Platform contract for making thumbnail bytes from videos and images, and opening file streams by
 * path.
 */
using System.IO;

namespace WelriVia.Interfaces
{
    public interface IMediaMetadata
    {
        byte[] GenerateThumbImageFromVideo(string url, long usecond);

        byte[] GenerateThumbnailFromImage(string url);

        Stream GetFileStream(string path);
    }
}
