/*
 * Builds the list of media shown by the viewer page for one observation. The media comes from the
 * unsaved-media table when the id is -1, from the stored media of a saved observation otherwise,
 * or from a list passed in. Items are sorted by MediaTypeID into image, audio and video lists:
 * audio gets a fixed icon and video gets a thumbnail made from the file. AddMediaToList then
 * merges them into AllMedia as images, then audio, then video, with consecutive Index values. The
 * commands open the matching player by Shell route, remove an item and broadcast its index, or go
 * back. InitialiseLists must run before AddMediaToList, because the latter reads the lists it
 * fills.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System;
using System.Reflection;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using WelriVia.Models;
using WelriVia.Helpers;
using WelriVia.Services;
using WelriVia.Views;
using System.Collections.ObjectModel;
using System.Linq;
using WelriVia.LanguageResources;

namespace WelriVia.ViewModels
{
    public class ImageViewerViewModel : INotifyPropertyChanged
    {
        private ObservationHelper obHelper;
        private bool hasRemoveButton;
        /// <summary>
        /// The page binds to this collection. Add and RemoveAt are reported by ObservableCollection
        /// itself, while the setter only matters when the whole collection is replaced.
        /// </summary>
        private ObservableCollection<MediaViewer> allMedia = new ObservableCollection<MediaViewer>();
        public ObservableCollection<MediaViewer> AllMedia
        {
            get
            {
                return allMedia;
            }
            set
            {
                allMedia = value;
                OnPropertyChanged("AllMedia");
            }
        }
        /// <summary>
        /// The audio and video path lists pair by position with AudioThumbSources and
        /// VideoThumbSources, since each path and its thumbnail are appended in the same branch.
        /// AddMediaToList reads them together with one index.
        /// </summary>
        public List<string> ImageSources { get; set; } = new List<string>();
        public List<string> VideoSources { get; set; } = new List<string>();
        public List<string> AudioSources { get; set; } = new List<string>();
        public List<ImageSource> VideoThumbSources { get; set; } = new List<ImageSource>();
        public List<ImageSource> AudioThumbSources { get; set; } = new List<ImageSource>();
        /// <summary>
        /// This is true for the unsaved-media table and for a passed-in list, and false for the
        /// media of a saved observation.
        /// </summary>
        public bool HasRemoveButton
        {
            get
            {
                return hasRemoveButton;
            }
            set
            {
                hasRemoveButton = value;
                OnPropertyChanged("HasRemoveButton");
            }
        }

        /// <summary>
        /// An id of -1 selects the unsaved-media table instead of a saved observation.
        /// </summary>
        public ImageViewerViewModel(int obId)
        {
            // Get all media belonging to selected
            // observation and initialise lists
            if (obId == -1)
            {
                List<UnsavedObservationMedia> unsavedMedia = App.ObservationDatabase.GetAllTableItems<UnsavedObservationMedia>();
                InitialiseLists(unsavedMedia);
                HasRemoveButton = true;
            }
            else
            {
                obHelper = new ObservationHelper();
                List<ObservationMedia> media = obHelper.GetAllMediaForObservation(obId);
                InitialiseLists(media);
                HasRemoveButton = false;
            }

            AddMediaToList();
        }

        public ImageViewerViewModel(List<ObservationMedia> media)
        {
            HasRemoveButton = true;
            obHelper = new ObservationHelper();
            InitialiseLists(media);
            AddMediaToList();

        }

        /// <summary>
        /// Type 1 goes to the image list and type 2 to the audio list with the bundled audio icon.
        /// Every other type is treated as video.
        /// </summary>
        private async void InitialiseLists(List<ObservationMedia> media)
        {
            foreach (ObservationMedia item in media)
            {
                if (item.MediaTypeID == 1)
                {
                    ImageSources.Add(item.MainPath);
                }
                else
                {
                    byte[] videoThumb;
                    if(item.MediaTypeID == 2)
                    {
                        AudioSources.Add(item.MainPath);
                        ImageSource img = ImageSource.FromFile("audio.png");
                        AudioThumbSources.Add(img);
                    }
                    else
                    {
                        VideoSources.Add(item.MainPath);
                        // The thumbnail bytes are produced on the spot by the platform service.
                        // The lambda captures the array, so each time the image opens its stream
                        // it gets a fresh MemoryStream over the same bytes.
                        videoThumb = DependencyService.Get<Interfaces.IMediaMetadata>().GenerateThumbImageFromVideo(item.MainPath, 1);
                        VideoThumbSources.Add(ImageSource.FromStream(() => new MemoryStream(videoThumb)));
                    }
                    
                }
            }
        }

        /// <summary>
        /// Applies the same sorting as the ObservationMedia overload to rows of the unsaved-media
        /// table.
        /// </summary>
        private async void InitialiseLists(List<UnsavedObservationMedia> media)
        {
            foreach (UnsavedObservationMedia item in media)
            {
                if (item.MediaTypeID == 1)
                {
                    ImageSources.Add(item.MainPath);
                }
                else
                {
                    byte[] videoThumb;
                    if (item.MediaTypeID == 2)
                    {
                        AudioSources.Add(item.MainPath);
                        ImageSource img = ImageSource.FromFile("audio.png");
                        AudioThumbSources.Add(img);
                    }
                    else
                    {
                        VideoSources.Add(item.MainPath);
                        videoThumb = DependencyService.Get<Interfaces.IMediaMetadata>().GenerateThumbImageFromVideo(item.MainPath, 1);
                        VideoThumbSources.Add(ImageSource.FromStream(() => new MemoryStream(videoThumb)));
                    }
                }
            }
        }

        /// <summary>
        /// Looks up an embedded resource named by the application type's namespace plus "." plus
        /// fileName. It returns null when no such resource exists, and otherwise reads the stream's
        /// full length in one Read call into an array of that size.
        /// </summary>
        public byte[] GetImageFromFile(string fileName)
        {
            TypeInfo typeInfo = Application.Current.GetType().GetTypeInfo();
            byte[] imageAsBytes = null;

            using (Stream stream = typeInfo.Assembly.GetManifestResourceStream(typeInfo.Namespace + "." + fileName))
            {
                if (stream != null)
                {
                    long length = stream.Length;
                    imageAsBytes = new byte[length];
                    stream.Read(imageAsBytes, 0, (int)length);
                }
            }

            return imageAsBytes;
        }

        private void AddMediaToList()
        {
            // Define height for image thumbs as screen width
            DisplayInfo displayInfo = DeviceDisplay.MainDisplayInfo;
            var width = displayInfo.Width;
            var density = displayInfo.Density;
            // The width is in pixels, so dividing by density gives device-independent units used
            // as a square-ish height. For example, 1080 px at density 2.625 gives 411.43, which
            // Convert.ToInt32 rounds to 411.
            int thumbHeight = Convert.ToInt32(width / density);

            // Add all to Observableclass with correct rendering options(this property is required to format view correctly)
            int count = 0;
            foreach (string source in ImageSources)
            {
                MediaViewer m = new MediaViewer() { Source = source, IsVideo = false, IsAudio = false, Index = count, ThumbHeightRequest = thumbHeight };
                AllMedia.Add(m);
                count++;
            }
            for (int i = 0; i < AudioSources.Count; i++)
            {
                // Audio items use a fixed height of 180. VideoPath holds the audio file path, and
                // AudioClickedCommand reads it from there.
                MediaViewer m = new MediaViewer() { Source = AudioThumbSources[i], IsAudio = true, IsVideo = false, VideoPath = AudioSources[i], Index = count, ThumbHeightRequest = 180 };
                AllMedia.Add(m);
                count++;
            }

            for (int i = 0; i < VideoSources.Count; i++)
            {
                MediaViewer m = new MediaViewer() { Source = VideoThumbSources[i], IsVideo = true, IsAudio = false, VideoPath = VideoSources[i], Index = count, ThumbHeightRequest = thumbHeight };
                AllMedia.Add(m);
                count++;
            }
        }

        public Command VideoClickedCommand
        {
            get
            {
                return new Command<MediaViewer>(async x => 
                {
                    // The route is registered on each tap before navigating, and the item's file
                    // path travels as the "path" query value.
                    Routing.RegisterRoute("video", typeof(VideoPlayer));
                    await Shell.Current.GoToAsync($"video?path={x.VideoPath}");

                });
            }
        }

        public Command AudioClickedCommand
        {
            get
            {
                return new Command<MediaViewer>(async x =>
                {
                    Routing.RegisterRoute("audio", typeof(AudioPlayer));
                    await Shell.Current.GoToAsync($"audio?path={x.VideoPath}");

                });
            }
        }

        public Command DeleteCommand
        {
            get
            {
                // After the user confirms, the item is removed at x.Index, which relies on Index
                // matching position. The old index is sent before renumbering. Renumbering then
                // restores the match for the next delete: removing index 1 of four items turns the
                // indices 2 and 3 into 1 and 2.
                return new Command<MediaViewer>(async x =>
                {
                    NavigationService navigationService = new NavigationService();
                    bool answer = await navigationService.DisplayAlert(AppResources.RemoveMediaTitle, AppResources.RemoveMediaMessage, AppResources.Yes, AppResources.No);
                    if(answer)
                    {
                        AllMedia.RemoveAt(x.Index);

                        // Send reference index to other page so it can remove from its own list
                        // (Can't use two way binding between the two observableclasses as they're
                        // different types)
                        MessagingCenter.Send(this, "DeleteMedia", x.Index);

                        // Update index of other items left
                        for (int i = 0; i < AllMedia.Count; i++)
                        {
                            AllMedia[i].Index = i;
                        }
                    }

                    // This check runs whether or not the user confirmed, and leaves the page once
                    // nothing is left to show.
                    if (AllMedia.Count == 0)
                    {
                        await Shell.Current.GoToAsync("..");
                    }
                });
            }
        }

        public Command PageBackCommand
        {
            get
            {
                // ".." moves one level back in the Shell navigation stack.
                return new Command(async () => await Shell.Current.GoToAsync(".."));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
