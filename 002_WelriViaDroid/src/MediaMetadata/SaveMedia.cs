/*
 * Holds two platform services. Thumbnails turns videos and images into JPEG byte arrays, and
 * SaveMedia copies picked photos, videos and audio into the DALVIRIAMedia folder under the
 * personal folder, naming each file by the current tick count. A saved photo is first written raw,
 * then read back by path through Thumbnails.CompressPickedImage and overwritten with a rotated,
 * shrunk JPEG. RemoveAllMedia deletes the files in that same folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using WelriVia.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(WelriVia.Droid.MediaMetadata.Thumbnails))]
[assembly: Dependency(typeof(WelriVia.Droid.MediaMetadata.SaveMedia))]
namespace WelriVia.Droid.MediaMetadata
{
    public class Thumbnails : IMediaMetadata
    {
        public byte[] GenerateThumbImageFromVideo(string url, long usecond)
        {
            Android.Media.MediaMetadataRetriever retriever = new Android.Media.MediaMetadataRetriever();
            Android.Graphics.Bitmap bitmap;

            try
            {
                retriever.SetDataSource(url);
                // The time is in microseconds, e.g. 1,000,000 asks for a frame one second in. If
                // SetDataSource fails, the exception propagates after Release runs.
                bitmap = retriever.GetFrameAtTime(usecond);
            }
            finally
            {
                retriever.Release();
            }


            if (bitmap != null)
            {
                MemoryStream stream = new MemoryStream();
                // Video frames are encoded at JPEG quality 100, while image thumbnails below use
                // 35.
                bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 100, stream);

                return stream.ToArray();
            }

            return null;
        }

        public byte[] GenerateThumbnailFromImage(string url)
        {

            // The image is decoded at full resolution. A file that cannot be decoded yields null,
            // and the method returns null.
            var bitmap = Android.Graphics.BitmapFactory.DecodeFile(url);

            if (bitmap != null)
            {

                MemoryStream stream = new MemoryStream();
                bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 35, stream);

                return stream.ToArray();

            }

            return null;

        }

        public Stream GetFileStream(string path)
        {
            // FileMode.Open throws if the file is missing. The caller owns the returned stream and
            // must dispose it.
            return new FileStream(path, FileMode.Open, FileAccess.Read);
        }

        public byte[] CompressPickedImage(string url)
        {
            var bitmap = Android.Graphics.BitmapFactory.DecodeFile(url);

            if (bitmap != null)
            {
                var exif = new Android.Media.ExifInterface(url);

                // The tag defaults to 1, meaning normal, when absent. Only 6, a 90° clockwise
                // rotation, is corrected, so other values such as 3 or 8 pass through unrotated.
                var rotation = exif.GetAttributeInt(Android.Media.ExifInterface.TagOrientation, 1);


                if (rotation == 6)
                {
                    Android.Graphics.Matrix matrix = new Android.Graphics.Matrix();
                    matrix.PostRotate(90);

                    // Rotating swaps the dimensions, e.g. 4000x3000 becomes 3000x4000. The source
                    // bitmap is recycled right after to free its native memory.
                    var rotated = Android.Graphics.Bitmap.CreateBitmap(bitmap, 0, 0,
                        bitmap.Width, bitmap.Height, matrix, true);
                    bitmap.Recycle();
                    bitmap = rotated;
                }



                MemoryStream stream = new MemoryStream();

                // Each side is divided by 1.5 and truncated, e.g. 3000x4000 becomes 2000x2666.
                var scaled = Android.Graphics.Bitmap.CreateScaledBitmap(bitmap, (int)(bitmap.Width / 1.5), (int)(bitmap.Height / 1.50), true);
                bitmap.Recycle();
                bitmap = scaled;

                // The final image is JPEG at quality 80.
                bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 80, stream);

                return stream.ToArray();

            }

            return null;
        }
    }

    /// <summary>
    /// Writes picked media into DALVIRIAMedia under names built from the tick count. Errors are
    /// caught and reported, and the path is returned even when the write failed.
    /// </summary>
    public class SaveMedia : ISaveMedia
    {
        /// <summary>
        /// One Thumbnails instance serves every photo save for this object.
        /// </summary>
        Thumbnails thumb = new Thumbnails();
        string ISaveMedia.SavePickedPhoto(Stream file, string fileName)
        {
            // The whole stream, from its current position to the end, is buffered in memory before
            // any file is written.
            var imagebytes = GetBytesFromStream(file);

            var dalviRiaMedia = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "DALVIRIAMedia");

            if (!Directory.Exists(dalviRiaMedia))
            {
                // A failure here is only logged. The write below then fails as well and is logged
                // separately.
                try
                {
                    Directory.CreateDirectory(dalviRiaMedia);
                }
                catch (System.Exception e)
                {
                    WelriVia.Helpers.ErrorHelper.PostError(e.ToString());
                }
            }

            dalviRiaMedia = Path.Combine(dalviRiaMedia, DateTime.Now.Ticks.ToString() + ".jpg");

            try
            {
                // The raw bytes are written first because CompressPickedImage reads by path. If it
                // returns null for an undecodable image, the second write throws and is caught,
                // and the raw file remains.
                File.WriteAllBytes(dalviRiaMedia, imagebytes);
                byte[] compressedBytes = thumb.CompressPickedImage(dalviRiaMedia);
                File.WriteAllBytes(dalviRiaMedia, compressedBytes);
            }
            catch (System.Exception e)
            {
                WelriVia.Helpers.ErrorHelper.PostError(e.ToString());
            }

            return dalviRiaMedia;
        }

        public string SavePickedVideo(Stream file, string fileName)
        {
            var mediaBytes = GetBytesFromStream(file);

            var dalviRiaMedia = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "DALVIRIAMedia");

            if (!Directory.Exists(dalviRiaMedia))
            {
                try
                {
                    Directory.CreateDirectory(dalviRiaMedia);
                }
                catch (System.Exception e)
                {
                    WelriVia.Helpers.ErrorHelper.PostError(e.ToString());
                }
            }

            // The extension is always .mp4, whatever fileName says.
            dalviRiaMedia = Path.Combine(dalviRiaMedia, DateTime.Now.Ticks.ToString() + ".mp4");

            try
            {
                File.WriteAllBytes(dalviRiaMedia, mediaBytes);
            }
            catch (System.Exception e)
            {
                WelriVia.Helpers.ErrorHelper.PostError(e.ToString());
            }

            return dalviRiaMedia;
        }

        public string SavePickedAudio(Stream file, string fileName)
        {
            var mediaBytes = GetBytesFromStream(file);

            var dalviRiaMedia = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "DALVIRIAMedia");

            if (!Directory.Exists(dalviRiaMedia))
            {
                try
                {
                    Directory.CreateDirectory(dalviRiaMedia);
                }
                catch (System.Exception e)
                {
                    WelriVia.Helpers.ErrorHelper.PostError(e.ToString());

                }
            }

            // The extension comes from fileName, e.g. "song.m4a" gives "<ticks>.m4a". A fileName
            // without an extension gives a file with none.
            dalviRiaMedia = Path.Combine(dalviRiaMedia, DateTime.Now.Ticks.ToString() + Path.GetExtension(fileName));

            try
            {
                File.WriteAllBytes(dalviRiaMedia, mediaBytes);
            }
            catch (System.Exception e)
            {
                WelriVia.Helpers.ErrorHelper.PostError(e.ToString());

            }

            return dalviRiaMedia;
        }



        public void RemoveAllMedia()
        {

            var dalviRiaMedia = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "DALVIRIAMedia");

            if (!Directory.Exists(dalviRiaMedia))
            {
                return;
            }

            // AllDirectories also removes files in any subfolders, but the folders themselves are
            // left in place.
            string[] filePaths = Directory.GetFiles(dalviRiaMedia, "*",
                                         SearchOption.AllDirectories);

            foreach (var file in filePaths)
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The source stream is read to its end but not disposed here, so the caller keeps
        /// ownership of it.
        /// </summary>
        static byte[] GetBytesFromStream(Stream fileContentStream)
        {
            using (var fileStream = new MemoryStream())
            {
                fileContentStream.CopyTo(fileStream);
                return fileStream.ToArray();
            }
        }

    }
}
