using System;
using System.Collections.Generic;
using System.ComponentModel;
 using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WelriVia.Helpers;
using WelriVia.Interfaces;
using WelriVia.LanguageResources;
using WelriVia.Media;
using WelriVia.Models;
using WelriVia.Services;
using WelriVia.Views;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using Command = Xamarin.Forms.Command;
using Device = Xamarin.Forms.Device;

namespace WelriVia.ViewModels
{
    /// <summary>
    /// View model for the create-observation screen. Media is kept as file paths in three lists;
    /// their combined count is held to five.
    /// </summary>
    public class CreateObservationViewModel : INotifyPropertyChanged
    {
        private List<string> imageSources;
        private List<string> videoSources;
        private List<string> audioSources;
        /// <summary>
        /// Holds one thumbnail per entry in videoSources. Both lists are read and removed at the
        /// same index.
        /// </summary>
        private List<ImageSource> videoThumbSources;
        private NavigationService navigationService;
        private DatabaseService databaseService;

        private bool soundButton1;
        public bool SoundButton1
        {
            get
            {
                return soundButton1;
            }
            set
            {
                soundButton1 = value;
                OnPropertyChanged("SoundButton1");
            }
        }

        private bool soundButton2;
        public bool SoundButton2
        {
            get
            {
                return soundButton2;
            }
            set
            {
                soundButton2 = value;
                OnPropertyChanged("SoundButton2");
            }
        }

        private bool soundButton3;
        public bool SoundButton3
        {
            get
            {
                return soundButton3;
            }
            set
            {
                soundButton3 = value;
                OnPropertyChanged("SoundButton3");
            }
        }

        private bool sending = false;
        public bool Sending
        {
            get
            {
                return sending;
            }
            set
            {
                sending = value;
                OnPropertyChanged("Sending");
            }
        }

        private List<DisplayChildSelect> childrenSelect = new List<DisplayChildSelect>();
        public List<DisplayChildSelect> ChildrenSelect
        {
            get
            {
                return childrenSelect;
            }
            set
            {
                childrenSelect = value;
                OnPropertyChanged("ChildrenSelect");
            }
        }

        private int imageDimensions;
        public int ImageDimensions
        {
            get
            {
                return imageDimensions;
            }
            set
            {
                imageDimensions = value;
                OnPropertyChanged("ImageDimensions");
            }
        }

        private int halfImageDimension;
        public int HalfImageDimension
        {
            get
            {
                return halfImageDimension;
            }
            // The setter raises no change notification. Bindings see only the value present when
            // they read it.
            set
            {
                halfImageDimension = value;
            }
        }

        private string title;
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                OnPropertyChanged("Title");
            }
        }

        private string comment;
        public string Comment
        {
            get
            {
                return comment;
            }
            set
            {
                comment = value;
                OnPropertyChanged("Comment");
            }
        }

        private List<string> observationMedia;
        public List<string> ObservationMedia
        {
            get
            {
                return observationMedia;
            }
            set
            {
                observationMedia = value;
            }
        }

        private List<Child> observationChildren = new List<Child>();

        public List<Child> ObservationChildren
        {
            get
            {
                return observationChildren;
            }
            set
            {
                observationChildren = value;
                OnPropertyChanged("ObservationChildren");
            }
        }

        private ImageSource image1Source;

        public ImageSource Image1Source
        {
            get
            {
                return image1Source;
            }
            set
            {
                image1Source = value;
                OnPropertyChanged("Image1Source");
            }
        }

        private ImageSource image2Source;

        public ImageSource Image2Source
        {
            get
            {
                return image2Source;
            }
            set
            {
                image2Source = value;
                OnPropertyChanged("Image2Source");
            }
        }

        private ImageSource image3Source;

        public ImageSource Image3Source
        {
            get
            {
                return image3Source;
            }
            set
            {
                image3Source = value;
                OnPropertyChanged("Image3Source");
            }
        }

        private bool doingWork = false;
        public bool DoingWork
        {
            get
            {
                return doingWork;
            }
            set
            {
                doingWork = value;
            }
        }

        private bool doingWorkVid = false;
        public bool DoingWorkVid
        {
            get
            {
                return doingWorkVid;
            }
            set
            {
                doingWorkVid = value;
                OnPropertyChanged("DoingWorkVid");
            }
        }

        private bool displayOverflow;
        public bool DisplayOverflow
        {
            get
            {
                return displayOverflow;
            }
            set
            {
                displayOverflow = value;
                OnPropertyChanged("DisplayOverflow");
            }
        }

        private bool playButton1;
        public bool PlayButton1
        {
            get
            {
                return playButton1;
            }
            set
            {
                playButton1 = value;
            }
        }

        private bool playButton2;
        public bool PlayButton2
        {
            get
            {
                return playButton2;
            }
            set
            {
                playButton2 = value;
            }
        }

        private bool playButton3;
        public bool PlayButton3
        {
            get
            {
                return playButton3;
            }
            set
            {
                playButton3 = value;
            }
        }


        private string overflowAmountText;
        public string OverflowAmountText
        {
            get
            {
                return overflowAmountText;
            }
            set
            {
                overflowAmountText = value;
                OnPropertyChanged("OverflowAmountText");
            }
        }

        private int overflowAmount = -2;
        private float progressBarProg;
        public float ProgressbarProg
        {
            get
            {
                return progressBarProg;
            }
            set
            {
                progressBarProg = value;
                OnPropertyChanged("ProgressbarProg");
            }
        }

        private string compressMessage;
        public string Compressmessage
        {
            get
            {
                return compressMessage;
            }
            set
            {
                compressMessage = value;
                OnPropertyChanged("Compressmessage");
            }
        }

        private string numberOfChildren;
        public string NumberOfChildren
        {
            get
            {
                return numberOfChildren;
            }
            set
            {
                numberOfChildren = value;
                OnPropertyChanged("NumberOfChildren");
            }
        }

        public CreateObservationViewModel()
        {
            imageSources = new List<string>();
            videoSources = new List<string>();
            audioSources = new List<string>();
            videoThumbSources = new List<ImageSource>();
            mediaHelper = new CameraGalleryHelper();
            navigationService = new NavigationService();
            databaseService = new DatabaseService();

            //Images
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            // Converts pixels to device-independent units. E.g. 1080 px at density 2.625 gives
            // about 411.4.
            var width = mainDisplayInfo.Width / mainDisplayInfo.Density;
            // Three thumbnails fill the width left after 100 units of margin. E.g. (411.4 - 100) /
            // 3 rounds to 104, so HalfImageDimension is 52.
            ImageDimensions = Convert.ToInt32((width - 100) / 3);
            HalfImageDimension = ImageDimensions / 2;

            //Get children

            List<Child> children = App.ObservationDatabase.GetAllTableItems<Child>();

            // A parent with exactly one child gets that child preselected, so no tagging step is
            // needed.
            if (children.Count == 1)
            {
                DisplayChildSelect dc = new DisplayChildSelect()
                {
                    Child1ID = children[0].PupilID,
                    Child1Name = children[0].PupilFirstName + " " + children[0].PupilLastName,
                    Child1FirstName = children[0].PupilFirstName,
                    Child1LastName = children[0].PupilLastName,
                    Child1Thumb =
                        children[0].PupilThumbnail.Length != 0 ? ImageSource.FromStream(() =>
                            new MemoryStream(children[0].PupilThumbnail)) : ImageSource.FromFile("child_face.png"),
                    Child1ThumbByte = children[0].PupilThumbnail,
                    Child1Selected = true,
                    Child1CheckboxOn = true,
                    Child1BranchID = children[0].BranchID
                };

                ChildrenSelect.Add(dc);
                GetSelectedChildren();
            }
        }

        public Command ClearCommand
        {
            get
            {
                return new Command(async () =>
                {
                    var answer = await navigationService.DisplayAlert(AppResources.ClearObservationTitle, AppResources.ClearObservationMessage, AppResources.Yes, AppResources.No);

                    if (answer)
                    {
                        ClearPage();

                        // Deselects every child after the confirmed clear, so the tag page starts
                        // empty.
                        foreach (var item in childrenSelect)
                        {
                            item.Child1Selected = false;
                        }   
                    }
                }
            );
            }
        }

        public Command SaveButtonCommand
        {
            get
            {
                return new Command(async () =>
                {
                    DatabaseService postService = new DatabaseService();
                    // Rebuilds ObservationChildren from the checkbox state, so validation and
                    // packaging use the current selection.
                    GetSelectedChildren();

                    // A comment that is empty or only whitespace blocks sending. Title is not
                    // checked.
                    if (Comment == null || Comment.Trim() == "")
                    {
                        navigationService.DisplayAlert(AppResources.CreateObservationCommentErrorTitle,
                            AppResources.CreateObservationCommentErrorMessage, AppResources.OK);
                        return;
                    }

                    if (ObservationChildren == null || ObservationChildren.Count == 0)
                    {
                        navigationService.DisplayAlert(AppResources.SelectedChildrenErrorTitle,
                            AppResources.SelectedChildrenErrorMessage, AppResources.OK);
                        return;
                    }

                    // Must run before PackageObservation, which decides the JSON shape by how many
                    // distinct branch keys there are.
                    FillListOfBranchKeys();

                    try
                    {
                        List<ObservationImage> media = await GetObservationImages();
                        // Set only after media preparation succeeds. The catch resets it.
                        Sending = true;
                        // GetObservationImages runs before PackageObservation because it can
                        // rewrite audioSources entries to the converted .mp3 path. Packaging first
                        // would send the old file names.
                        await postService.PostObservation(await PackageObservation(), media);
                        ClearPage();
                        foreach (var item in childrenSelect)
                        {
                            item.Child1Selected = false;
                        }
                        DependencyService.Get<IToastMessages>().ToastAlert(AppResources.ObservationSuccess);
                    }
                    catch (Exception exe)
                    {
                        Sending = false;
                        // Media and text are kept for a retry. The children list is emptied, but
                        // the next save rebuilds it from childrenSelect.
                        observationChildren.Clear();
                        navigationService.DisplayAlert(AppResources.ObservationFailure,
                            AppResources.ObservationFailureMessage, AppResources.OK);
                    }
                }
            );
            }
        }

        /// <summary>
        /// Builds the JSON body. Each media entry's "File" is the bare file name, which must match
        /// ObservationImage.File from GetObservationImages.
        /// </summary>
        private async Task<string> PackageObservation()
        {
            UserShortDetails user = App.ObservationDatabase.GetFirstTableItem<UserShortDetails>();

            Dictionary<string, object> observation = new Dictionary<string, object>();
            observation["ObservationTitle"] = Title;
            observation["ObservationComment"] = Comment;
            // Local device time, not UTC.
            observation["ObservationDate"] = DateTime.Now;
            observation["ParentGUID"] = user.UserGUID;
            List<Dictionary<string, object>> pupils = new List<Dictionary<string, object>>();
  
            // One branch puts BranchKey once on the observation. Several branches put a BranchKey
            // on each pupil instead.
            if (branchKeys.Count == 1)
            {
                observation["BranchKey"] = branchKeys[0];

                foreach (Child item in observationChildren)
                {
                    Dictionary<string, object> obChild = new Dictionary<string, object>();
                    obChild["PupilID"] = item.PupilID;
                    pupils.Add(obChild);
                }
            }
            else
            {
                foreach (Child item in observationChildren)
                {
                    Dictionary<string, object> obChild = new Dictionary<string, object>();
                    obChild["PupilID"] = item.PupilID;
                    obChild["BranchKey"] =
                        App.ObservationDatabase.GetBranchByBranchId(item.BranchID).BranchKey;
                    pupils.Add(obChild);
                }
            }

            observation["Pupils"] = pupils;

            List<Dictionary<string,object>> mediaItems = new List<Dictionary<string, object>>();
            foreach (var item in imageSources)
            {
                Dictionary<string, object> mediai = new Dictionary<string, object>();
                // TypeID codes are 1 for image, 3 for video and 2 for audio. They must agree with
                // TypeId in GetObservationImages.
                mediai["TypeID"] = 1;
                mediai["File"] = Path.GetFileName(item);
                mediai["ThumbnailFile"] = "thumb_" + Path.GetFileName(item);
                mediaItems.Add(mediai);
            }

            foreach (var item in videoSources)
            {
                Dictionary<string, object> mediai = new Dictionary<string, object>();
                mediai["TypeID"] = 3;
                mediai["File"] = Path.GetFileName(item);
                // Video thumbnails are named after the video with a .jpg extension, e.g.
                // "clip.mp4" becomes "thumb_clip.jpg".
                mediai["ThumbnailFile"] = "thumb_" + Path.GetFileName(item).Replace(".mp4", ".jpg");
                mediaItems.Add(mediai);
            }

            foreach (var item in audioSources)
            {
                Dictionary<string, object> mediai = new Dictionary<string, object>();
                mediai["TypeID"] = 2;
                mediai["File"] = Path.GetFileName(item);
                // Audio has no thumbnail, so an empty string is sent.
                mediai["ThumbnailFile"] = "";
                mediaItems.Add(mediai);
            }

            observation["Media"] = mediaItems;

            return JsonConvert.SerializeObject(observation, Formatting.Indented);
        }

        /// <summary>
        /// Produces the upload list in the same image, video, audio order as PackageObservation.
        /// </summary>
        private async Task<List<ObservationImage>> GetObservationImages()
        {
            List<ObservationImage> media = new List<ObservationImage>();

            foreach (var item in imageSources)
            {
                string name = Path.GetFileName(item);
                var imageThumb = DependencyService.Get<IMediaMetadata>().GenerateThumbnailFromImage(item);
                ObservationImage image = new ObservationImage()
                {
                    File = name,
                    Source = item,
                    ThumbSource = imageThumb,
                    TypeId = 1
                };

                media.Add(image);
            }

            foreach (var item in videoSources)
            {
                string name = Path.GetFileName(item);
                var imageThumb = DependencyService.Get<IMediaMetadata>().GenerateThumbImageFromVideo(item, 1L);
                ObservationImage image = new ObservationImage()
                {
                    File = name,
                    Source = item,
                    ThumbSource = imageThumb,
                    TypeId = 3
                };
                
                media.Add(image);
            }

            for (int i = 0; i < audioSources.Count; i++)
            {
                string name = Path.GetFileName(audioSources[i]);
                ObservationImage obImage = new ObservationImage()
                {
                    File = name,
                    Source = audioSources[i],
                    TypeId = 2
                };

                // Any audio not ending in ".mp3" is sent through ConvertFileToMp3. The extension
                // comparison is case-sensitive.
                if (Path.GetExtension(obImage.Source) != ".mp3")
                {
                    string recordingBase64 = mediaHelper.ConvertToBase64(obImage.Source);
                    string currentFormat = Path.GetExtension(obImage.Source);
                    DatabaseService ds = new DatabaseService();
                    string mp3Base64 =
                        await ds.ConvertFileToMp3(recordingBase64, currentFormat.Substring(1, currentFormat.Length - 1));
                    byte[] bytesRecording = mediaHelper.ConvertFromBase64(mp3Base64);
                    obImage.Source = mediaHelper.SaveMediaToFile(bytesRecording, "audio.mp3");
                    // Writing back into audioSources lets PackageObservation pick up the .mp3 file
                    // name.
                    audioSources[i] = obImage.Source;
                }

                media.Add(obImage);

            }

            return media;
        }

        List<string> branchKeys = new List<string>();
        /// <summary>
        /// Collects the distinct branch keys of the tagged children, afresh for each save. Only
        /// keys not already in branchKeys are added.
        /// </summary>
        private void FillListOfBranchKeys()
        {
            branchKeys.Clear();
            foreach (var item in observationChildren)
            {
                Branch branch = App.ObservationDatabase.GetBranchByBranchId(item.BranchID);

                if (!branchKeys.Contains(branch.BranchKey))
                {
                    branchKeys.Add(branch.BranchKey);
                }
            }
        }

        public Command AddMediaButtonCommand
        {
            get
            {
                return new Command(
                    async () =>
                    {
                        // Checked before any picker opens, so a full set shows the limit alert
                        // instead of a picker.
                        if (!IsSpaceForMedia())
                        {
                            return;
                        }

                        if (Device.RuntimePlatform == "Android")
                        {
                            string action = await navigationService.DisplayActionSheet(AppResources.AddMedia,
                                AppResources.Cancel,
                                AppResources.AddPhotoVideo, AppResources.AddAudio);

                            // The returned button text is compared with English literals. These
                            // branches match only when AppResources yields exactly those strings.
                            if (action == null || action == "Cancel")
                            {
                                return;
                            }
                            else if (action == "Pick Audio")
                            {
                                PickAudio();
                            }
                            else
                            {
                                PickMedia();
                            }
                        }
                        else
                        {
                            if (Device.RuntimePlatform == "iOS")
                            {
                                // The action sheet is tinted black while it is open. White is
                                // restored on cancel and in DisplayImagesAndOverflow.
#if __IOS__
                                UIKit.UIBarButtonItem.Appearance.TintColor = UIKit.UIColor.Black;
#endif
                            }

                            string action = await navigationService.DisplayActionSheet(AppResources.AddPhotoVideo,
                                AppResources.Cancel,
                                AppResources.PickPhoto, AppResources.PickVideo, AppResources.PickAudio);

                            if (action == null || action == "Cancel")
                            {
                                if (Device.RuntimePlatform == "iOS")
                                {
#if __IOS__
                                    UIKit.UIBarButtonItem.Appearance.TintColor = UIKit.UIColor.White;
#endif
                                }
                                return;
                            }
                            else
                            {

                                try
                                {
                                    if (action == "Pick Photo")
                                    {
                                        PickPhotos();
                                    }
                                    else if (action == "Pick Audio")
                                    {
                                        PickAudio();
                                    }
                                    else
                                    {
                                        await PickVideo();
                                    }
                                }
                                catch (Exception e)
                                {
                                    await navigationService.DisplayAlert(AppResources.MediaFailure, e.Message,
                                        AppResources.Yes, AppResources.No);
                                }
                            }
                        }


                    }
                );
            }
        }

        CameraGalleryHelper mediaHelper;
        private async void PickMedia()
        {
            List<string> mediaResult;

            NavigationService navigationService = new NavigationService();
            DoingWork = true;
            try
            {
                Preferences.Set("Lock", false);
                mediaResult = await mediaHelper.PickMedia();

                if (mediaResult == null)
                {
                    DoingWork = false;
                    return;
                }

                // The lists, bound properties and alerts are touched on the main thread; the
                // compression itself is awaited. Busy flags are cleared when the loop ends.
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    foreach (var item in mediaResult)
                    {
                        // Media stop being added once five items are held in total.
                        if (imageSources.Count + videoSources.Count + audioSources.Count >= 5)
                        {
                            DoingWork = false;
                            DoingWorkVid = false;
                            break;
                        }

                        // .mp4, .mov and .m4v are treated as video. Everything else is treated as
                        // an image.
                        if (Path.GetExtension(item) == ".mp4" || Path.GetExtension(item) == ".mov" || Path.GetExtension(item) == ".m4v")
                        {
                            var compressedVideo = await CompressVideo(item);
                            // CompressVideo has shown the alert for a video it could not prepare.
                            if (!File.Exists(compressedVideo))
                            {
                                continue;
                            }
                            var videoThumb = DependencyService.Get<IMediaMetadata>().GenerateThumbImageFromVideo(compressedVideo, 0L);

                            videoThumbSources.Add(ImageSource.FromStream(() =>
                                new MemoryStream(videoThumb)));
                            videoSources.Add(compressedVideo);

                            DoingWork = false;
                            DoingWorkVid = false;
                        }
                        else
                        {
                            imageSources.Add(item);
                        }
                    }

                    DisplayImagesAndOverflow();
                    DoingWork = false;
                    DoingWorkVid = false;
                });
            }
            catch (Exception e)
            {
                ErrorHelper.PostError(e.ToString());
                navigationService.DisplayAlert(AppResources.MediaFailure, AppResources.MediaFailureMessage,
                    AppResources.OK);
            }
        }

        /// <summary>
        /// Returns either the compressed file path or one of the strings "No video", "File error",
        /// "Compress error" or "Other error". Callers must tell these apart from a path.
        /// </summary>
        private async Task<string> CompressVideo(string path)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                if (path == null)
                {
                    return "No video";
                }

                DoingWorkVid = true;

                if (Path.GetExtension(path) == ".mov" || Path.GetExtension(path) == ".m4v")
                {
                    // .mov and .m4v files are renamed to .mp4 before being passed to the
                    // compressor.
                    string mp4Path = Path.ChangeExtension(path, ".mp4");
                    File.Move(path, mp4Path);
                    path = mp4Path;
                }

                Compressmessage = "Processing video - Please wait";
                var convertedPath = await DependencyService.Get<ICompressVideo>().PrepareVideoToCompress(path);
                videoSources.Add(convertedPath);
                path = convertedPath;

                return path;
            }

            else if (Device.RuntimePlatform == Device.Android)
            {
                if (path == null)
                {
                    DoingWork = false;
                    return "No video";
                }
                DoingWorkVid = true;

                try
                {

                    Compressmessage = AppResources.VideoProcessing;
                    var compressedVideo = await DependencyService.Get<ICompressVideo>().PrepareVideoToCompress(path);

                    // These strings come back from PrepareVideoToCompress instead of exceptions.
                    // Each one shows its own alert and clears both busy flags.
                    if (compressedVideo == "Cant read file" || compressedVideo == "File error")
                    {
                        navigationService.DisplayAlert(AppResources.FileErrorTitle, AppResources.FileErrorMessage,
                            AppResources.OK);
                        DoingWork = false;
                        DoingWorkVid = false;
                        return "File error";
                    }
                    else if (compressedVideo == "Compress failed")
                    {
                        navigationService.DisplayAlert(AppResources.CompressionErrorTitle,
                            AppResources.CompressionErrorMessage, AppResources.OK);
                        DoingWork = false;
                        DoingWorkVid = false;
                        return "Compress error";
                    }

                    return compressedVideo;
                }

                catch (Exception e)
                {
                    ErrorHelper.PostError(e.ToString());
                    // Logged, then rethrown so the caller's handler still sees the failure.
                    throw;
                }

            }
            else
            {
                return "Other error";
            }
        }

        /// <summary>
        /// Stops at the first item that fails validation or finds no space, keeping what was added
        /// before it. Each accepted photo is recorded through SaveMediaSource.
        /// </summary>
        private async void PickPhoto()
        {
            DoingWork = true;
            DoingWorkVid = true;
            Compressmessage = "Adding media...";
       
            var mediaResult = await mediaHelper.PickPhoto();
            foreach (var item in mediaResult)
            {
                if (!ValidatePhotoItem(item))
                {
                    DoingWork = false;
                    DoingWorkVid = false;
                    DisplayImagesAndOverflow();
                    return;
                }
                if (!IsSpaceForMedia())
                {
                    DoingWork = false;
                    DoingWorkVid = false;
                    DisplayImagesAndOverflow();
                    return;
                }

                imageSources.Add(item);
                SaveMediaSource(false, item);
            }
            DisplayImagesAndOverflow();
            DoingWork = false;
            DoingWorkVid = false;
        }

        /// <summary>
        /// Adds picked photos until five items are held in total. Any exception ends the pick
        /// silently.
        /// </summary>
        private async void PickPhotos()
        {
            try
            {
                List<string> image = await mediaHelper.PickPhotos();

                if (image == null || image.Count == 0)
                {
                    return;
                }

                foreach (var item in image)
                {
                    if (imageSources.Count + videoSources.Count + audioSources.Count >= 5)
                    {
                        DoingWork = false;
                        DoingWorkVid = false;
                        break;
                    }

                    imageSources.Add(item);
                }

                DisplayImagesAndOverflow();
            }
            catch (Exception e)
            {
                return;
            }
        }

        private async Task PickVideo()
        {
            DoingWork = true;

            string videoPath = await mediaHelper.PickVideo();

            // Returns with DoingWork still true when nothing was picked.
            if (videoPath == null || videoPath == "")
            {
                return;
            }

            // The file is renamed to .mp4 before compression, as in CompressVideo.
            if (Path.GetExtension(videoPath) == ".mov" || Path.GetExtension(videoPath) == ".m4v")
            {
                string mp4Path = Path.ChangeExtension(videoPath, ".mp4");
                File.Move(videoPath, mp4Path);
                videoPath = mp4Path;
            }

            if (imageSources.Count + videoSources.Count + audioSources.Count < 5)
            {
                DoingWorkVid = true;
                Compressmessage = AppResources.VideoProcessing;

                var compressedVideo =
                    await DependencyService.Get<ICompressVideo>().PrepareVideoToCompress(videoPath);
                // The picked file is deleted once the compressed copy exists. Only the compressed
                // path is kept.
                File.Delete(videoPath);
                videoSources.Add(compressedVideo);

                SaveMediaSource(true, compressedVideo);

                // The thumbnail is taken from the compressed file, so it matches what is uploaded.
                var videoThumb = DependencyService.Get<IMediaMetadata>().GenerateThumbImageFromVideo(compressedVideo, 1L);

                DoingWorkVid = false;
                DoingWork = false;

                videoThumbSources.Add(ImageSource.FromStream(() =>
                    new MemoryStream(videoThumb)));
            }

            DisplayImagesAndOverflow();
        }

        private async void PickAudio()
        {
            try
            {
                List<string> audio = await mediaHelper.PickAudio();

                if (audio == null || audio.Count == 0)
                {
                    return;
                }

                // Adds clips until five items are held in total. The rest of the picked list is
                // ignored.
                foreach (var item in audio)
                {
                    if (imageSources.Count + videoSources.Count + audioSources.Count >= 5)
                    {
                        DoingWork = false;
                        DoingWorkVid = false;
                        break;
                    }

                    audioSources.Add(item);
                }

                DisplayImagesAndOverflow();
            }
            catch (Exception e)
            {
                ErrorHelper.PostError(e.ToString());
            }

        }

        public Command ImageClickedCommand
        {
            get
            {
                return new Command(
                    async () =>
                    {
                        if (imageSources.Count == 0 && videoSources.Count == 0 && audioSources.Count == 0) return;

                        List<UnsavedObservationMedia> savedMedia = new List<UnsavedObservationMedia>();
                        // Order matters: images, then videos, then audio. The DeleteMedia handler
                        // below maps the viewer's index back using the same order.
                        foreach (var item in imageSources)
                        {
                            UnsavedObservationMedia unsaved = new UnsavedObservationMedia()
                            {
                                MainPath = item,
                                MediaThumbPath = item,
                                MediaThumbSource = item,
                                MediaTypeID = 1
                            };

                            savedMedia.Add(unsaved);
                        }

                        for (int i = 0; i < videoSources.Count; i++)
                        {
                            UnsavedObservationMedia unsaved = new UnsavedObservationMedia()
                            {
                                MainPath = videoSources[i],
                                MediaTypeID = 3,
                                MediaThumbSource = videoThumbSources[i].ToString()
                            };

                            savedMedia.Add(unsaved);
                        }

                        for (int i = 0; i < audioSources.Count; i++)
                        {
                            UnsavedObservationMedia unsaved = new UnsavedObservationMedia()
                            {
                                MainPath = audioSources[i],
                                MediaTypeID = 2
                            };

                            savedMedia.Add(unsaved);
                        }

                        // Dropping and recreating the table replaces any previous snapshot, so the
                        // viewer sees only the current media.
                        App.ObservationDatabase.DropTable<UnsavedObservationMedia>();
                        App.ObservationDatabase.CreateTable<UnsavedObservationMedia>();

                        foreach (var item in savedMedia)
                        {
                            App.ObservationDatabase.SaveTableItem<UnsavedObservationMedia>(item);
                        }

                        // Unsubscribe before subscribing so that repeated taps leave a single
                        // DeleteMedia handler.
                        MessagingCenter.Unsubscribe<ImageViewerViewModel, int>(this, "DeleteMedia");
                        MessagingCenter.Subscribe<ImageViewerViewModel, int>(this, "DeleteMedia",
                            (sender, arg) =>
                            {
                                bool foundItem = false;

                                // arg is a flat index into the viewer's combined list. This
                                // loop claims it only when it is below imageSources.Count.
                                for (int i = 0; i < imageSources.Count; i++)
                                {
                                    if (i == arg)
                                    {
                                        // Only images are deleted from disk here. Videos and audio
                                        // are just dropped from the lists.
                                        File.Delete(imageSources[i]);

                                        imageSources.RemoveAt(i);
                                        foundItem = true;
                                        break;
                                    }
                                }

                                if (!foundItem)
                                {
                                    for (int i = 0; i < videoSources.Count; i++)
                                    {
                                        // Index mapping follows the viewer's order: images, then
                                        // audio, then videos. With 2 images, 2 audio clips and 1
                                        // video, arg 4 is video index 0 (4 - 2 - 2).
                                        if (i + imageSources.Count + audioSources.Count == arg)
                                        {
                                            // videoThumbSources is removed at the same index,
                                            // because the code reads and removes both lists in
                                            // step.
                                            videoSources.RemoveAt(i);
                                            videoThumbSources.RemoveAt(i);
                                            foundItem = true;
                                            break;
                                        }
                                    }

                                    if (!foundItem)
                                    {
                                        for (int i = 0; i < audioSources.Count; i++)
                                        {
                                            if (i + imageSources.Count == arg)
                                            {
                                                audioSources.RemoveAt(i);
                                                foundItem = true;
                                                break;
                                            }
                                        }
                                    }
                                }

                                DisplayImagesAndOverflow();
                            });

                        Routing.RegisterRoute("create/images", typeof(ImageViewerPage));

                        // obid -1 tells the viewer to show the unsaved media written above.
                        await Shell.Current.GoToAsync("//create/images?obid=" + -1);
                        
                    }
                );
            }
        }

        public Command TagChildrenButtonCommand
        {
            get
            {
                return new Command(
                    async () =>
                    {
                        try
                        {

                            // Pupil IDs are joined with commas so the tag page can preselect them,
                            // e.g. "12,15".
                            string pupilIds = "";
                            foreach (var item in ObservationChildren)
                            {
                                pupilIds += item.PupilID.ToString() + ",";
                            }

                            pupilIds = pupilIds.TrimEnd(',');

                            // The tag page sends back the whole selection list, which replaces
                            // childrenSelect. The tagged children are then recomputed.
                            MessagingCenter.Unsubscribe<TagChildViewModel, List<DisplayChildSelect>>(this, "UpdateChildren");
                            MessagingCenter.Subscribe<TagChildViewModel, List<DisplayChildSelect>>(this, "UpdateChildren",
                                (sender, arg) =>
                                {
                                    childrenSelect = arg;

                                    GetSelectedChildren();
                                });

                            Routing.RegisterRoute("create/tagchild", typeof(TagChildPage));

                            await Shell.Current.GoToAsync("//create/tagchild?childlist=" + pupilIds);
                        }
                        catch (Exception ex)
                        {
                            navigationService.DisplayAlert("Error", ex.ToString(), AppResources.Close);
                        }
                    }
                );
            }
        }

        private bool ValidatePhotoItem(string path)
        {
            // Only an exact ".mp4" extension is rejected. Other video extensions pass.
            bool validInput = Path.GetExtension(path) != ".mp4";

            if (!validInput)
            {
                navigationService.DisplayAlert(AppResources.WrongMediaTitle, AppResources.WrongMediaMessage,
                    AppResources.Close);
            }

            return validInput;
        }

        /// <summary>
        /// Counts images, videos and audio together. Shows the limit alert when returning false.
        /// </summary>
        private bool IsSpaceForMedia()
        {
            bool hasSpace = imageSources.Count + videoSources.Count + audioSources.Count < 5;

            if (!hasSpace)
            {
                navigationService.DisplayAlert(AppResources.MediaLimitTitle, AppResources.MediaLimitMessage, AppResources.Close);
            }

            return hasSpace;
        }

        /// <summary>
        /// Up to three preview slots are filled in the order images, video thumbnails, audio icon.
        /// The Play and Sound flags mark which slot holds which kind.
        /// </summary>
        private void DisplayImagesAndOverflow()
        {
            // Everything is reset first so a removed item doesn't leave a stale preview.
            Image1Source = null;
            Image2Source = null;
            Image3Source = null;
            DisplayOverflow = false;
            PlayButton1 = false;
            PlayButton2 = false;
            PlayButton3 = false;
            SoundButton1 = false;
            SoundButton2 = false;
            SoundButton3 = false;

            if (imageSources.Count + videoSources.Count + audioSources.Count > 0)
            {
                int i = 1;
                foreach (var item in imageSources)
                {
                    if (i == 1)
                    {
                        Image1Source = imageSources[0];
                        i++;
                    }
                    else if (i == 2)
                    {
                        Image2Source = imageSources[1];
                        i++;
                    }
                    else if (i == 3)
                    {
                        Image3Source = imageSources[2];
                        i++;
                    }
                }

                foreach (var item in videoThumbSources)
                {
                    if (i == 1)
                    {
                        Image1Source = item;
                        PlayButton1 = true;
                        i++;
                    }
                    else if (i == 2)
                    {
                        Image2Source = item;
                        PlayButton2 = true;
                        i++;
                    }
                    else if (i == 3)
                    {
                        Image3Source = item;
                        PlayButton3 = true;
                        i++;
                    }
                }

                foreach (var item in audioSources)
                {
                    if (i == 1)
                    {
                        Image1Source = "audio.png";
                        SoundButton1 = true;
                        i++;
                    }
                    else if (i == 2)
                    {
                        Image2Source = "audio.png";
                        SoundButton2 = true;
                        i++;
                    }
                    else if (i == 3)
                    {
                        Image3Source = "audio.png";
                        SoundButton3 = true;
                        i++;
                    }
                }

                // The overflow badge appears from four items, since only three slots exist.
                if (imageSources.Count + videoSources.Count + audioSources.Count >= 4)
                {
                    DisplayOverflow = true;
                }

                // Example: 5 items give "+2". With three or fewer items the text is still set
                // (e.g. "+-1" for 2), but the badge stays hidden.
                overflowAmount = imageSources.Count + videoSources.Count + audioSources.Count - 3;
                OverflowAmountText = "+" + overflowAmount;
            }

            if (Device.RuntimePlatform == "iOS")
            {
#if __IOS__
                UIKit.UIBarButtonItem.Appearance.TintColor = UIKit.UIColor.White;
#endif
            }
        }

        /// <summary>
        /// Rebuilds ObservationChildren in place from the selected entries and sets the count
        /// label, e.g. "(2)".
        /// </summary>
        private void GetSelectedChildren()
        {
            int i = 0;
            ObservationChildren.Clear();
            foreach (var item in childrenSelect.Where(c => c.Child1Selected))
            {
                ObservationChildren.Add(App.ObservationDatabase.GetChildByPupilID(item.Child1ID));
                i++;
            }
            NumberOfChildren = "(" + i + ")";
        }

        /// <summary>
        /// Records a media path in the UnObservationImage table.
        /// </summary>
        private void SaveMediaSource(bool isVideo, string path)
        {
            UnObservationImage savedImage = new UnObservationImage()
            {
                IsVideo = isVideo,
                MainPath = path
            };

            App.ObservationDatabase.SaveTableItem(savedImage);
        }

        /// <summary>
        /// Restores title and comment from the first UnfinishedObservation row, if there is one,
        /// and recomputes the thumbnail size as the constructor does.
        /// </summary>
        public void FillScreen()
        {
            UnfinishedObservation unfinished =
                App.ObservationDatabase.GetFirstTableItem<UnfinishedObservation>();

            List<UnObservationImage> unobsImages =
                App.ObservationDatabase.GetAllTableItems<UnObservationImage>();

            List<UnObservationChild> unobsChildren =
                App.ObservationDatabase.GetAllTableItems<UnObservationChild>();

            if (unfinished != null)
            {
                Title = unfinished.Title;
                Comment = unfinished.Comment;
            }

            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var width = mainDisplayInfo.Width / mainDisplayInfo.Density;
            ImageDimensions = Convert.ToInt32((width - 100) / 3);
        }

        /// <summary>
        /// Resets the form and all media lists. The platform ISaveMedia service is then asked to
        /// remove all media.
        /// </summary>
        private void ClearPage()
        {
            Comment = "";
            Title = "";
            Image1Source = null;
            Image2Source = null;
            Image3Source = null;
            Sending = false;
            DisplayOverflow = false;

            imageSources.Clear();
            videoSources.Clear();
            audioSources.Clear();
            videoThumbSources.Clear();

            // Cleared in place, so ObservationChildren sees the same empty list.
            observationChildren.Clear();

            NumberOfChildren = "";

            DependencyService.Get<ISaveMedia>().RemoveAllMedia();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
