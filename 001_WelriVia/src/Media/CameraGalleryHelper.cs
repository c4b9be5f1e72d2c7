/*
 * Lets the user pick images, videos or audio and passes each picked file to the platform's
 * ISaveMedia service, returning the paths that service gives back. Picking goes through the
 * Xamarin.Essentials FilePicker and MediaPicker or the Media plugin's photo picker. The store
 * helpers then open each result, choose photo, video or audio saving, and collect the returned
 * paths. From the public pick methods, null means nothing was picked or picking failed. The other
 * members handle files: video preparation through ICompressVideo, base64 conversion, raw writes,
 * and saving bytes into a media folder under the documents directory.
 */
using WelriVia.Helpers;
using WelriVia.Interfaces;
using WelriVia.LanguageResources;
using WelriVia.Services;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WelriVia.Media
{
    public class CameraGalleryHelper
    {
        /// <summary>
        /// Alert service used by PickPhotos; PickPhoto creates its own local instance instead.
        /// </summary>
        NavigationService navigationService = new NavigationService();
        /// <summary>
        /// Runs the media picker and then saves every picked file, so the list holds the saved-copy
        /// paths, not the picker's originals; null comes back when the picker yields null or
        /// throws.
        /// </summary>
        public async Task<List<string>> PickMedia()
        {
            List<string> paths = new List<string>();

            var files = await RetrieveFiles();

            if (files == null)
            {
                return null;
            }
            var items = await StorePhotos(files);
            foreach (var path in items)
            {
                paths.Add(path);
            }
            return paths;
        }

        private async Task<IEnumerable<FileResult>> RetrieveFiles()
        {
            // Limits picking to images and videos: iOS filters by uniform type identifiers,
            // Android by MIME wildcards, and no entry is given for other platforms.
            var fileType = new FilePickerFileType(
                       new Dictionary<DevicePlatform, IEnumerable<string>>
                   {
                           { DevicePlatform.iOS, new[] { "public.image", "public.video" } },
                            { DevicePlatform.Android, new[] { "image/*", "video/*" } }
                   });

            PickOptions options = new PickOptions
            {
                PickerTitle = "Pick Media",
                FileTypes = fileType
            };
            // Any picker exception is reported through ErrorHelper and turned into null, which
            // PickMedia treats the same as a cancel.
            try
            {
                return await FilePicker.PickMultipleAsync(options);
            }
            catch (Exception ex)
            {
                ErrorHelper.PostError(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Same flow as PickMedia, but limited to audio and saved through SavePickedAudio.
        /// </summary>
        public async Task<List<string>> PickAudio()
        {
            List<string> paths = new List<string>();
            var files = await RetrieveAudio();
            if (files == null)
            {
                return null;
            }
            var items = await StoreAudio(files);
            foreach (var path in items)
            {
                paths.Add(path);
            }
            return paths;
        }

        private async Task<List<string>> StoreAudio(IEnumerable<FileResult> files)
        {
            List<string> paths = new List<string>();
            // The counter starts at 1 and rises only after a successful save, so at most 20 files
            // are saved; later files are skipped silently. For example, 25 picked files give 20
            // paths.
            int counter = 1;
            foreach (var file in files)
            {
                if (counter <= 20)
                {
                    try
                    {
                        var stream = await file.OpenReadAsync();

                        var path = DependencyService.Get<ISaveMedia>().SavePickedAudio(stream, file.FileName);
                        stream.Dispose();
                        paths.Add(path);
                        counter++;
                    }
                    catch (Exception ex)
                    {
                        // Any failure stops the loop and is rethrown as a plain Exception carrying
                        // only the original message, so the paths already saved are not returned.
                        throw new Exception(ex.Message);
                    }
                }
            }
            return paths;
        }

        private async Task<IEnumerable<FileResult>> RetrieveAudio()
        {
            var fileType = new FilePickerFileType(
                       new Dictionary<DevicePlatform, IEnumerable<string>>
                   {
                           { DevicePlatform.iOS, new[] { "public.audio" } },
                            { DevicePlatform.Android, new[] { "audio/*" } }
                   });

            PickOptions options = new PickOptions
            {
                PickerTitle = "Pick Audio",
                FileTypes = fileType
            };
            try
            {
                return await FilePicker.PickMultipleAsync(options);
            }
            catch (Exception ex)
            {
                ErrorHelper.PostError(ex.ToString());
                return null;
            }
        }

        private async Task<List<string>> StorePhotos(IEnumerable<FileResult> files)
        {
            List<string> paths = new List<string>();
            int counter = 1;
            foreach (var file in files)
            {
                // Same 20-file cap as StoreAudio, counting only successful saves.
                if (counter <= 20)
                {
                    try
                    {
                        var stream = await file.OpenReadAsync();
                        // The extension in lower case, so ".MOV" is a video too.
                        var extension = System.IO.Path.GetExtension(file.FileName).ToLowerInvariant();
                        string path = "";
                        // Only these three extensions count as video. For example, "clip.MOV"
                        // becomes ".mov" and goes to SavePickedVideo, while ".avi" or a name
                        // without an extension goes to SavePickedPhoto.
                        if (extension == ".mp4" || extension == ".mov" || extension == ".m4v")
                        {
                            path = DependencyService.Get<ISaveMedia>().SavePickedVideo(stream, file.FileName);
                        }
                        else
                        {
                            path = DependencyService.Get<ISaveMedia>().SavePickedPhoto(stream, file.FileName);
                        }

                        stream.Dispose();
                        paths.Add(path);
                        counter++;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(ex.Message);
                    }
                }
            }
            return paths;
        }

        /// <summary>
        /// Overload for plain file paths from the Media plugin: opens each file from disk and saves
        /// it as a photo under its file name. Exceptions are swallowed, so after a failure the list
        /// holds only the files saved before it; for example, three paths with the second one
        /// unreadable give one result.
        /// </summary>
        private List<string> StorePhotos(List<string> files)
        {
            var mediaPaths = new List<string>();
            try
            {
                foreach (var file in files)
                {
                    using (FileStream st = new FileStream(file, FileMode.Open))
                    {
                        var path = DependencyService.Get<ISaveMedia>().SavePickedPhoto(st, System.IO.Path.GetFileName(file));

                        mediaPaths.Add(path);
                    }
                }

            }
            catch (Exception)
            {

            }
            return mediaPaths;
        }

        /// <summary>
        /// Picks photos with the Media plugin at medium size and quality 30, and returns the
        /// plugin's own file paths without copying them through ISaveMedia. The "Lock" preference
        /// is set to false first and back to true only on the success path; an unsupported device
        /// or a cancel returns null and leaves it false.
        /// </summary>
        public async Task<List<string>> PickPhoto()
        {
            Preferences.Set("Lock", false);
            await CrossMedia.Current.Initialize();

            NavigationService navigationService = new NavigationService();

            List<string> imageSources = new List<string>();
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                navigationService.DisplayAlert(AppResources.PhotoSupportTitle, AppResources.PhotoSupportMessage, AppResources.OK);
                return null;
            }

            var files = await CrossMedia.Current.PickPhotosAsync(new PickMediaOptions
            {
                PhotoSize = PhotoSize.Medium,
                CompressionQuality = 30,
            });

            // Checks if the user cancels the picking process and returns null
            if (files == null)
                return null;

            foreach (var file in files)
            {
                imageSources.Add(file.Path);
            }
            Preferences.Set("Lock", true);

            return imageSources;
        }

        /// <summary>
        /// Picks a single video with MediaPicker and returns the path that ISaveMedia gives for the
        /// stored copy, or null on cancel.
        /// </summary>
        public async Task<string> PickVideo()
        {
            var file = await MediaPicker.PickVideoAsync();
            if (file == null)
            {
                return null;
            }
            return await StoreVideo(file);
        }

        /// <summary>
        /// Like PickPhoto, but with quality 20, no Lock preference, and each picked file copied
        /// through the path-based StorePhotos; any exception, inner or outer, ends in null.
        /// </summary>
        public async Task<List<string>> PickPhotos()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {

                    navigationService.DisplayAlert(AppResources.PhotoSupportTitle, AppResources.PhotoSupportMessage, AppResources.OK);
                    return null;
                }

                try
                {
                    var files = await CrossMedia.Current.PickPhotosAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.Medium,
                        CompressionQuality = 20,
                    });

                    // Checks if the user cancels the picking process and returns null
                    if (files == null)
                        return null;

                    List<string> sources = new List<string>();

                    foreach (var media in files)
                    {
                        sources.Add(media.Path);
                    }

                    // Replaces the plugin paths with the saved-copy paths; a copy failure shortens
                    // the list rather than throwing.
                    sources = StorePhotos(sources);

                    return sources;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Opens the picked file, saves it as a video, and disposes the stream once the save
        /// returns.
        /// </summary>
        private async Task<string> StoreVideo(FileResult file)
        {
            var stream = await file.OpenReadAsync();

            var path = DependencyService.Get<ISaveMedia>().SavePickedVideo(stream, file.FileName);
            stream.Dispose();
            return path;
        }

        /// <summary>
        /// CompressVideoAndroid and TrimVideoIOS both forward to the same
        /// ICompressVideo.PrepareVideoToCompress call, and the result is whatever path that service
        /// produces.
        /// </summary>
        public async Task<string> CompressVideoAndroid(string path)
        {
            return await DependencyService.Get<ICompressVideo>().PrepareVideoToCompress(path);
        }

        public async Task<string> TrimVideoIOS(string path)
        {
            return await DependencyService.Get<ICompressVideo>().PrepareVideoToCompress(path);
        }

        public string GetAppRootDirectory()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        /// <summary>
        /// A folder named "DALVIRIA Media" under the documents folder; it is not created here, but
        /// SaveMediaToFile creates it when missing.
        /// </summary>
        public string GetMediaDirectory()
        {
            return Path.Combine(GetAppRootDirectory(), "DALVIRIA Media");
        }

        /// <summary>
        /// FileMode.Create creates or truncates the file, so count bytes starting at array[offset]
        /// replace any earlier content.
        /// </summary>
        public void Write(string path, byte[] array, int offset, int count)
        {
            using (var fs = new FileStream(path, FileMode.Create))
            {
                fs.Write(array, offset, count);
            }
        }

        /// <summary>
        /// Reads the whole file into memory before encoding; ConvertFromBase64 is the inverse and
        /// throws FormatException on invalid input.
        /// </summary>
        public string ConvertToBase64(string path)
        {
            byte[] imageBytes = System.IO.File.ReadAllBytes(path);
            return Convert.ToBase64String(imageBytes);
        }

        public byte[] ConvertFromBase64(string base64)
        {
            return Convert.FromBase64String(base64);
        }

        /// <summary>
        /// Writes the bytes to a new file in the media folder, named by the current tick count plus
        /// inputPath's extension with its case kept. For example, "a.JPG" at tick 1234 gives
        /// "1234.JPG"; only the extension of inputPath is used.
        /// </summary>
        public string SaveMediaToFile(byte[] bytes, string inputPath)
        {
            var documentsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DALVIRIA Media");
            if (!Directory.Exists(documentsPath))
            {
                Directory.CreateDirectory(documentsPath);
            }

            var extension = Path.GetExtension(inputPath);
            var mediaName = DateTime.Now.Ticks.ToString();

            mediaName += extension;
            documentsPath = Path.Combine(documentsPath, mediaName);

            // A write failure is logged through ErrorHelper with the full exception, then rethrown
            // with only its message.
            try
            {
                File.WriteAllBytes(documentsPath, bytes);
                return documentsPath;
            }
            catch (Exception exc)
            {
                ErrorHelper.PostError(exc.ToString());
                throw new Exception(exc.Message);
            }
        }

    }
}
