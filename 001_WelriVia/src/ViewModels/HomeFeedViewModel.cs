/*
 * Drives a home feed of observations for one branch. It loads branches from the local database,
 * refreshes server data for the chosen branch, and then pages observations into a bound collection
 * ten at a time. SwipeDownRefresh resets paging, checks the portal dates from freshly fetched
 * config, runs two background update tasks and then calls FillDisplayList for the first page;
 * LoadMoreObservations calls FillDisplayList for later pages. The StopRefreshHomeView flag,
 * together with _isLock and _isAllItemLoaded, keeps refreshes and page fetches from overlapping.
 * Commands open Shell pages for next steps, assessments, comments and media, post likes and
 * rebuild the like text, and download full-size media before showing the viewer.
 */
using WelriVia.Helpers;
using WelriVia.Interfaces;
using WelriVia.LanguageResources;
using WelriVia.Media;
using WelriVia.Models;
using WelriVia.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Xamarin.Forms;
using Xamarin.Essentials;
using WelriVia.Views;
using System.Security.Cryptography;

namespace WelriVia.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged through NotifyPropertyChanged for most bound properties;
    /// ItemThreshold, CurrentObservationID, LoadingObs and Branches raise no notification, so
    /// changing them in code does not refresh the view.
    /// </summary>
    public class HomeFeedViewModel : INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// Remote service used for config keys, likes and full media; created in the constructor
        /// before the first SwipeDownRefresh, which depends on it.
        /// </summary>
        private DatabaseService database;
        /// <summary>
        /// Field-initialised, so it is ready before the constructor runs; supplies paged display
        /// observations, media lists and the background ID and activity updates.
        /// </summary>
        ObservationHelper obHelper = new ObservationHelper();
        /// <summary>
        /// Resolves the local media directory and writes downloaded files; assigned in the
        /// constructor.
        /// </summary>
        CameraGalleryHelper mediaHelper;
        public Command RemainingItemCommand
        {
            get
            {
                return new Command(() =>
                {
                });
            }
        }
        /// <summary>
        /// Each read of a command property builds a new Command instance. The refresh runs only
        /// when no refresh is under way; SwipeDownRefresh itself sets StopRefreshHomeView to true
        /// on entry and back to false on exit.
        /// </summary>
        public Command RefreshListCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (StopRefreshHomeView == false)
                    {
                        await SwipeDownRefresh();
                        // Clears the flag again after the awaited refresh, also after the
                        // closed-portal early return, where SwipeDownRefresh has already cleared
                        // it.
                        StopRefreshHomeView = false;
                    }
                });
            }
        }
        /// <summary>
        /// The parameter is an observation ID, passed to the next-step page as the obid query
        /// value.
        /// </summary>
        public Command ShowNextStepsForObservationCommand
        {
            get
            {
                return new Command<int>(async (x) =>
                {
                    try
                    {
                        // The preference flag is set before navigation; the route is registered on
                        // every run and then reached with an absolute route.
                        Preferences.Set("ShowingNextSteps", true);
                        Routing.RegisterRoute("home/nextstep", typeof(NextStepPage));
                        await Shell.Current.GoToAsync($"///home/nextstep?obid={x}");
                    }
                    catch (Exception error)
                    {
                        // Any failure from registration or navigation is shown to the user with
                        // the full exception text instead of propagating.
                        navigationService.DisplayAlert("Error", error.ToString(), AppResources.Close);
                    }
                });
            }
        }
        public Command LoadMoreObservations
        {
            get
            {
                return new Command(async () =>
                {
                    /* Don't call this for the first set - FillDisplayList() already does this the first time
                    * it is called from SwipeDownRefresh(). Doing it here too adds fetches some rows twice
                    */
                    if (DisplayObservations.Count > 0)
                    {
                        await FillDisplayList();
                    }
                });
            }
        }
        /// <summary>
        /// Same pattern as the next-step command, with the "ShowingAssessments" flag and the
        /// assessment page route.
        /// </summary>
        public Command ShowAssessmentsForObservationCommand
        {
            get
            {
                return new Command<int>(async (x) =>
                {
                    try
                    {
                        Preferences.Set("ShowingAssessments", true);
                        Routing.RegisterRoute("home/assessment", typeof(AssessmentPage));
                        await Shell.Current.GoToAsync($"///home/assessment?obid={x}");
                    }
                    catch (Exception error)
                    {
                        navigationService.DisplayAlert("Error", error.ToString(), AppResources.Close);
                    }
                });
            }
        }
        /// <summary>
        /// Takes an observation ID and looks up its card in DisplayObservations; the card must be
        /// present, since myObs is read before the try block below.
        /// </summary>
        public Command ShowCommentPanelCommand
        {
            get
            {
                return new Command<int>(async (x) =>
                {
                    DisplayObservation myObs = DisplayObservations.Where(id => id.ObsID == x).FirstOrDefault();
                    // Drops the handlers registered for a card opened earlier (see the setter).
                    NumberOfComments = myObs.NumberOfComments;
                    // Make changes to Comment number on screen when it is updated in database
                    MessagingCenter.Subscribe<CommentViewModel, int>(this, "InsertComment",
                    (sender, arg) =>
                    {
                        // arg is the comment total sent by CommentViewModel; with a Comments
                        // resource of "Comments" and arg 3 the card reads "Comments (3)".
                        myObs.NumberOfComments = AppResources.Comments + " (" + arg.ToString() + ")";
                    });
                    MessagingCenter.Subscribe<CommentViewModel, int>(this, "DeleteComment",
                    (sender, arg) =>
                    {
                        myObs.NumberOfComments = AppResources.Comments + " (" + arg.ToString() + ")";
                    });

                    // Set before navigation, whether or not navigation then succeeds.
                    Preferences.Set("ShowingComments", true);

                    try
                    {
                        Routing.RegisterRoute("home/comments", typeof(CommentPage));
                        await Shell.Current.GoToAsync($"///home/comments?obid={x}");
                    }
                    catch (Exception error)
                    {
                        navigationService.DisplayAlert("Error", error.ToString(), AppResources.Close);
                    }
                });
            }
        }
        /// <summary>
        /// Takes the whole card so it can update LikedByUser, LikesString and the button image and
        /// colour in place. The cached likes are read from the local database before the post, so
        /// the text rebuilt below starts from that local copy, not from the server's answer.
        /// </summary>
        public Command LikeObservationCommand
        {
            get
            {
                return new Command<DisplayObservation>(async (x) =>
                {
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    UserShortDetails details = App.ObservationDatabase.GetFirstTableItem<UserShortDetails>();
                    List<ObservationLike> likes = App.ObservationDatabase.GetAllObservationLikesByObservationID(x.ObsID);

                    // The branch key comes from the selected branch, so Branches must have an
                    // entry at selectedBranchIndex.
                    parameters["BranchKey"] = Branches[selectedBranchIndex].BranchKey;
                    parameters["ParentGUID"] = details.UserGUID;
                    parameters["ObsID"] = x.ObsID;
                    parameters["PupilID"] = x.ObsPupilID;
                    parameters["TypeID"] = 1;   // 1 = Like, 2 = UnLike
                    // Only the exact string "Success" counts as success; any other response shows
                    // a toast and leaves the card unchanged.
                    string response = await database.PostLike(parameters);

                    if (response == "Success")
                    {
                        // Update structure with latest likes for observaion
                        UserShortDetails details1 = App.ObservationDatabase.GetFirstTableItem<UserShortDetails>();
                        string list = "";

                        // The liked state is flipped on the card first, and the loop and both
                        // branches below read the flipped value.
                        x.LikedByUser = !x.LikedByUser;
                        // Add name to the list if the like wasn't removed and count it if not already in the list
                        bool likedByParent = false;
                        // Counting starts from the cached likes; the current user is matched by
                        // comparing UserName with first and last name joined by one space.
                        int likeCount = likes.Count;
                        foreach (ObservationLike like in likes)
                        {
                            if (like.UserName == details1.UserFirstName + " " + details1.UserLastName)
                            {
                                likedByParent = true;
                                if (x.LikedByUser == false) // Don't add it to the list if it's been removed
                                {
                                    likeCount--;
                                    continue;
                                }
                            }
                            // Each kept name is followed by a comma and space; the liked branch
                            // appends the user's name after the last separator, the other branch
                            // trims the last two characters.
                            list = list + like.UserName + ", ";
                        }
                        // If button has been pressed and user hasn't already been added to the list
                        if (x.LikedByUser == true)
                        {
                            // Example: cached likes hold only Ann and user Bob likes; the loop
                            // gives "Ann, " and count 1, Bob is appended, the count becomes 2 and,
                            // with a Likes resource of "Likes", the text reads "Likes (2): Ann,
                            // Bob".
                            if (likedByParent == false)
                            {
                                likeCount++;
                                list = list + details1.UserFirstName + " " + details1.UserLastName;
                            }
                            list = list.Insert(0, AppResources.Likes + " (" + likeCount.ToString() + "): ");
                            x.LikesString = list;
                            x.LikeButtonImage = "thumb_blue.png";
                            x.LikeTextColour = "#3882cc";
                        }
                        else
                        {
                            list = list.Insert(0, AppResources.Likes + " (" + likeCount.ToString() + "): ");
                            // Example: cached likes Ann and Bob and Bob unlikes; the loop skips
                            // Bob and drops the count to 1, giving "Likes (1): Ann, " and then
                            // "Likes (1): Ann". With no cached likes the prefix "Likes (0): "
                            // itself loses its last two characters, leaving "Likes (0)".
                            list = list.Remove(list.Length - 2, 2);
                            x.LikesString = list;
                            x.LikeButtonImage = "thumb_grey.png";
                            x.LikeTextColour = "#878686";
                        }
                    }
                    else
                    {
                        // Resolves the platform toast service through DependencyService.
                        var toastMessge = DependencyService.Get<IToastMessages>();
                        toastMessge.ToastAlert("There was a problem liking this observation");
                    }
                });
            }
        }
        /// <summary>
        /// Takes an observation ID, makes sure each of its media items has a full-size local file
        /// while showing progress, then opens the image viewer page.
        /// </summary>
        public Command OpenImageViewerCommand
        {
            get
            {
                return new Command<int>(async (x) =>
                {
                    List<ObservationMedia> media = obHelper.GetAllMediaForObservation(x);
                    Observation parentObservation = App.ObservationDatabase.GetObservationByObservationID(x);

                    // With no media nothing is shown and no navigation happens; the parent
                    // observation has already been read by this point.
                    if (media.Count == 0)
                    {
                        return;
                    }

                    // Show progress bar
                    DoingWorkMedia = true;
                    // Progress starts at 0 with a "(0/n)" counter in the download message, n being
                    // the total media count.
                    ProgressbarProg = 0f;
                    int mediaCounter = 0;
                    MediaDownloadMessage = AppResources.DownloadingMedia + " (0/" + media.Count.ToString() + ")";

                    foreach (var media_ in media)
                    {
                        // Don't get any child public videos
                        if (parentObservation.CIPCount > 0 && media_.MediaTypeID == 3)
                            continue;

                        // The directory is resolved, and created if missing, on each pass of the
                        // loop.
                        string dir = mediaHelper.GetMediaDirectory();
                        Branch branch = Branches[selectedBranchIndex];
                        if (!Directory.Exists(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }

                        string filePath = "";
                        string extension;
                        // Type 1 is stored as .jpg, 2 as .mp3 and 3 as .mp4; image and video names
                        // reuse the thumbnail's file name with "_main" added, so a later open
                        // finds the file written earlier.
                        if (media_.MediaTypeID == 1)
                        {
                            extension = ".jpg";
                            filePath = Path.Combine(dir, Path.GetFileNameWithoutExtension(media_.MediaThumbPath) + "_main" + extension);
                        }
                        else if (media_.MediaTypeID == 2) // Audio
                        {
                            extension = ".mp3";
                            // Audio names come from the current clock ticks, so each pass builds a
                            // new path and the existence check below does not find a file written
                            // on an earlier pass.
                            filePath = Path.Combine(dir, DateTime.Now.Ticks.ToString() + "_main" + extension);
                        }
                        else if (media_.MediaTypeID == 3) // Video
                        {
                            extension = ".mp4";
                            filePath = Path.Combine(dir, Path.GetFileNameWithoutExtension(media_.MediaThumbPath) + "_main" + extension);
                        }

                        // Only write file if it doesn't exist
                        if ((!File.Exists(filePath) || media_.MainPath == null))
                        {
                            // The full file is requested only when no file exists at the path or
                            // the row has no MainPath yet.
                            Dictionary<string, object> parameters = new Dictionary<string, object>();
                            parameters["BranchKey"] = branch.BranchKey;
                            parameters["MediaID"] = media_.MediaID;
                            try
                            {
                                // The response's "data" entry holds a JSON string whose MediaData
                                // field carries the file as Base64.
                                var response = await database.GetFullImage(parameters);
                                JObject jsonData = JObject.Parse(response["data"] as string);
                                string mediaData = jsonData["MediaData"].ToString();
                                string mediaContentType = jsonData["MediaContentType"].ToString();
                                byte[] bytes = Convert.FromBase64String(mediaData);

                                mediaHelper.Write(filePath, bytes, 0, bytes.Length);

                                // The new path is saved on the media row so the viewer and later
                                // opens can use it.
                                media_.MainPath = filePath;
                                App.ObservationDatabase.UpdateTableItem<ObservationMedia>(media_);
                            }
                            catch (System.Exception fimgex)
                            {
                                // A failed download or write is posted and the loop moves to the
                                // next item, so navigation still happens.
                                ErrorHelper.PostError("Error getting Full Image: " + fimgex.Message.ToString());
                            }
                        }

                        mediaCounter++;
                        MediaDownloadMessage = AppResources.DownloadingMedia + " (" + mediaCounter.ToString() + "/" + media.Count.ToString() + ")";
                        // Example: with 4 items, after the first the message ends "(1/4)" and the
                        // bar is at 0.25. Videos skipped at the top of the loop do not advance the
                        // counter.
                        ProgressbarProg = (float)mediaCounter / (float)media.Count;
                    }

                    DoingWorkMedia = false;

                    // Set after the downloads finish and before navigation.
                    Preferences.Set("ShowingMedia", true);

                    // Navigate to media page
                    Routing.RegisterRoute("home/images", typeof(ImageViewerPage));
                    try
                    {
                        // This route uses two leading slashes, where the other commands use three;
                        // navigation errors are posted to ErrorHelper rather than shown.
                        await Shell.Current.GoToAsync($"//home/images?obid={x}");
                    }
                    catch (Exception ex)
                    {
                        ErrorHelper.PostError("Error navigating to Image Viewer: " + ex.Message.ToString());
                    }
                });
            }
        }
        /// <summary>
        /// Bound busy indicator; FillDisplayList sets it together with _isLock.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                NotifyPropertyChanged("IsLoading");
            }
        }
        /// <summary>
        /// Static, so every instance of this view model shares one list; SwipeDownRefresh clears it
        /// and FillDisplayList appends each card it adds to DisplayObservations.
        /// </summary>
        private static ObservableCollection<DisplayObservation> allObservations = new ObservableCollection<DisplayObservation>();
        /// <summary>
        /// Refresh, paging and RefreshPage clear and append in place, so bindings keep the same
        /// collection object.
        /// </summary>
        private ObservableCollection<DisplayObservation> displayObservations = new ObservableCollection<DisplayObservation>();
        public ObservableCollection<DisplayObservation> DisplayObservations
        {
            get
            {
                return displayObservations;
            }
            set
            {
                displayObservations = value;
                NotifyPropertyChanged("DisplayObservations");
            }
        }
        /// <summary>
        /// Paging offset passed to GetDisplayObservations; reset to 0 by SwipeDownRefresh and
        /// advanced after each non-empty page.
        /// </summary>
        public int setNumber;
        /// <summary>
        /// Also the short-page test: a page with fewer than 10 rows ends paging.
        /// </summary>
        private const int PageSize = 10; // Number of items to get per 'page'
        private int counter; // Count display items per page to know when to add new page
        private bool fillingList;
        /// <summary>
        /// _isLock blocks a second FillDisplayList while one is fetching; _isAllItemLoaded stops
        /// further fetches once a short page arrives; SwipeDownRefresh resets both.
        /// </summary>
        private bool _isLoading, _isLock, _isAllItemLoaded;
        private List<Branch> branches;
        /// <summary>
        /// Read by index through selectedBranchIndex.
        /// </summary>
        public List<Branch> Branches
        {
            get { return branches; }
            set
            {
                branches = value;
            }
        }
        private int itemThreshold = 1;
        private int currentObservationID;
        private string numberOfComments;
        private string commentToAdd;
        private int selectedBranchIndex;
        private bool loadingObs, settingSelectorVisible;
        public int ItemThreshold
        {
            get
            {
                return itemThreshold;
            }
            set
            {
                itemThreshold = value;
            }
        }
        public int CurrentObservationID
        {
            get
            {
                return currentObservationID;
            }
            set
            {
                currentObservationID = value;
            }
        }
        /// <summary>
        /// Label text for a card's comment count. The setter also removes this instance's
        /// InsertComment and DeleteComment subscriptions, so any assignment drops handlers added
        /// before it.
        /// </summary>
        public string NumberOfComments
        {
            get
            {
                return numberOfComments;
            }
            set
            {
                numberOfComments = value;
                Xamarin.Forms.MessagingCenter.Unsubscribe<CommentViewModel, int>(this, "InsertComment");
                Xamarin.Forms.MessagingCenter.Unsubscribe<CommentViewModel, int>(this, "DeleteComment");
                NotifyPropertyChanged("NumberOfComments");
            }
        }
        public string CommentToAdd
        {
            get
            {
                return commentToAdd;
            }
            set
            {
                commentToAdd = value;
                NotifyPropertyChanged("CommentToAdd");
            }
        }
        /// <summary>
        /// changed is computed before the field is written, because after the write the comparison
        /// would always be equal. A refresh runs only for a real change made while
        /// StopRefreshHomeView is false.
        /// </summary>
        public int SelectedBranchIndex
        {
            get
            {
                return selectedBranchIndex;
            }
            set
            {
                // Do stuff only when value changes
                bool changed = selectedBranchIndex != value && StopRefreshHomeView == false;
                selectedBranchIndex = value;
                if (changed)
                {
                    // Not awaited: the setter returns while the refresh is still running, and
                    // because the refresh holds StopRefreshHomeView, further index changes start
                    // no new refresh until it ends.
                    SwipeDownRefresh();
                }
            }
        }
        public bool LoadingObs
        {
            get
            {
                return loadingObs;
            }
            set
            {
                loadingObs = value;
            }
        }

        public bool SettingSelectorVisible
        {
            get
            {
                return settingSelectorVisible;
            }
            set
            {
                settingSelectorVisible = value;
                NotifyPropertyChanged("SettingSelectorVisible");
            }
        }

        private bool noObservations;
        public bool NoObservations
        {
            get
            {
                return noObservations;
            }
            set
            {
                noObservations = value;
                NotifyPropertyChanged("NoObservations");
            }
        }
        private bool infoPanelWindow;
        public bool InfoPanelWindow
        {
            get
            {
                return infoPanelWindow;
            }
            set
            {
                infoPanelWindow = value;
                NotifyPropertyChanged("InfoPanelWindow");
            }
        }
        private bool commentPanelWindow;
        public bool CommentPanelWindow
        {
            get
            {
                return commentPanelWindow;
            }
            set
            {
                commentPanelWindow = value;
                NotifyPropertyChanged("CommentPanelWindow");
            }
        }
        private bool nextStepWindow;
        public bool NextStepWindow
        {
            get
            {
                return nextStepWindow;
            }
            set
            {
                nextStepWindow = value;
                NotifyPropertyChanged("NextStepWindow");
            }
        }
        private bool assessmentWindow;
        public bool AssessmentWindow
        {
            get
            {
                return assessmentWindow;
            }
            set
            {
                assessmentWindow = value;
                NotifyPropertyChanged("AssessmentWindow");
            }
        }
        private bool stopRefreshHomeView;
        /// <summary>
        /// Guard shared by RefreshListCommand and the SelectedBranchIndex setter; SwipeDownRefresh
        /// holds it true while it runs.
        /// </summary>
        public bool StopRefreshHomeView
        {
            get
            {
                return stopRefreshHomeView;
            }
            set
            {
                stopRefreshHomeView = value;
                NotifyPropertyChanged("StopRefreshHomeView");
            }
        }
        private bool refreshing;
        public bool Refreshing
        {
            get
            {
                return refreshing;
            }
            set
            {
                refreshing = value;
                NotifyPropertyChanged("Refreshing");
            }
        }
        /// <summary>
        /// DoingWorkMedia, ProgressbarProg and MediaDownloadMessage drive the download progress
        /// display in OpenImageViewerCommand.
        /// </summary>
        private bool doingWorkMedia;
        public bool DoingWorkMedia
        {
            get
            {
                return doingWorkMedia;
            }
            set
            {
                doingWorkMedia = value;
                NotifyPropertyChanged("DoingWorkMedia");
            }
        }
        private float progressbarProg;
        public float ProgressbarProg
        {
            get
            {
                return progressbarProg;
            }
            set
            {
                progressbarProg = value;
                NotifyPropertyChanged("ProgressbarProg");
            }
        }
        private string mediaDownloadMessage;
        public string MediaDownloadMessage
        {
            get
            {
                return mediaDownloadMessage;
            }
            set
            {
                mediaDownloadMessage = value;
                NotifyPropertyChanged("MediaDownloadMessage");
            }
        }
        private NavigationService navigationService;

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Methods
        /// <summary>
        /// Loads branches, sets up the branch selector and services, then starts the first refresh.
        /// </summary>
        public HomeFeedViewModel()
        {
            loadingObs = true;

            // Get Branches and decide if we need selector or not
            branches = App.ObservationDatabase.GetAllTableItems<Branch>();
            // The selector shows only when there is more than one branch; SwipeDownRefresh reads
            // branches[0] next, so at least one branch row must exist.
            if (branches.Count > 1)
            {
                SettingSelectorVisible = true;
            }
            else
            {
                SettingSelectorVisible = false;
            }
            // We have to stop refresh from trying to run when setting the intial branch selector index.
            StopRefreshHomeView = true;
            selectedBranchIndex = 0;
            StopRefreshHomeView = false;

            // Created before SwipeDownRefresh, which uses database and navigationService.
            database = new DatabaseService();
            navigationService = new NavigationService();
            mediaHelper = new CameraGalleryHelper();
            // Not awaited: the constructor returns while the first refresh is still running.
            SwipeDownRefresh();
        }
        /// <summary>
        /// Appends the next page of observations for the selected branch. It returns at once when
        /// paging has ended or another fetch holds the lock; SwipeDownRefresh clears both flags
        /// before its first call.
        /// </summary>
        public async Task FillDisplayList()
        {
            if (!_isAllItemLoaded)
            {
                if (!_isLock)
                {
                    IsLoading = _isLock = true;

                    // Example: on the first call setNumber is 0 and PageSize 10, so rows from
                    // offset 0 are requested for the selected branch's key.
                    List<DisplayObservation> newlyLoadedObs = await obHelper.GetDisplayObservations(setNumber, PageSize, branches[selectedBranchIndex].BranchKey);

                    // Example: 7 rows come back, so paging ends and LoadMoreObservations fetches
                    // nothing until the next refresh.
                    if (newlyLoadedObs.Count < PageSize)
                    {
                        _isAllItemLoaded = true;
                    }

                    // Add number to increment observations to previous number of observations
                    if (newlyLoadedObs.Count > 0)
                    {
                        // The offset moves by the first row's NIncrement plus one; setNumber 0
                        // with NIncrement 9 gives 10 for the next request. The toast test below
                        // reads this already advanced value.
                        setNumber = setNumber + newlyLoadedObs[0].NIncrement;
                        setNumber++;

                        // Only show alert when adding new observations, not when getting first ones
                        if (setNumber > 1)
                        {
                            var toastMessage = DependencyService.Get<IToastMessages>();
                            toastMessage.ToastAlert(AppResources.LoadingObservations);
                        }

                        foreach (DisplayObservation observation in newlyLoadedObs)
                        {
                            // When ConfigKey.PortalObservationFilter is true, rows with TypeID 2
                            // are skipped; when it is false every row passes this test and only
                            // the duplicate check applies.
                            if (!ConfigKey.PortalObservationFilter || observation.TypeID != 2) // Don't add Public Observations if the config item is false
                            {
                                // Only add observations that aren't already displayed
                                if (DisplayObservations.Where(di => di.ObsID == observation.ObsID).Count() <= 0)
                                {
                                    DisplayObservations.Add(observation);
                                    allObservations.Add(observation);
                                }
                            }
                        }
                    }
                    // The lock is released after the loop, so the cards are in place before
                    // another fetch can start.
                    _isLock = IsLoading = false;

                    // The empty-feed flag is raised only when the first page is empty; a later
                    // empty page just ends paging.
                    if (newlyLoadedObs.Count == 0 && setNumber == 0)
                    {
                        NoObservations = true;
                    }
                }
            }
        }
        /// <summary>
        /// Full reload for the selected branch, in this order: guard flags, config fetch, portal
        /// date check, clearing of lists and offset, two background updates, first page.
        /// </summary>
        public async Task SwipeDownRefresh()
        {
            // Held true until the end, so pull-to-refresh and branch changes are ignored
            // meanwhile; the paging flags are reset so the FillDisplayList call below is not
            // blocked.
            StopRefreshHomeView = true;
            _isAllItemLoaded = false;
            _isLock = false;
            Refreshing = true;

            // Set preferences with info for logo update and push notifications
            Preferences.Set("BranchName", branches[selectedBranchIndex].BranchFriendlyName);
            Preferences.Set("BranchKey", branches[selectedBranchIndex].BranchKey);
            
            // Get the latest config first
            await database.GetConfigKeys(branches[selectedBranchIndex].BranchKey);

            // If we are outside the portal dates, tell the user and exit (can't just view, there is nothing in the database to view).
            if ((ConfigKey.RequestDate < ConfigKey.PortalOpenDate) || (ConfigKey.RequestDate > ConfigKey.PortalCloseDate))
            {
                // When the request date falls before the open date or after the close date, the
                // refresh stops here: the flags are cleared and the existing list and offset stay
                // as they were.
                Refreshing = false;
                navigationService.DisplayAlert(AppResources.MenuPortfolio, "Your Nursery/School Parent Portal is currently closed. Please speak to the nursery or school directly for assistance", AppResources.Close);
                StopRefreshHomeView = false;
                Refreshing = false;
                return; // Get me out of here and on with the next task
            }
            // Reached only within the portal dates; offset and both lists are reset so the first
            // page starts from zero.
            setNumber = 0;
            allObservations.Clear();
            DisplayObservations.Clear();
            NoObservations = false;
            ConfigModel lastTime = App.ObservationDatabase.GetFirstTableItem<ConfigModel>();
            DateTime lastConfigUpdate = new DateTime(1900, 1, 1);
            // A missing row or a row with LocalID 0 is replaced by one with LocalID 1 and date
            // 1900-01-01, and that date is then passed to GetObservationActivityForUser.
            if ((lastTime == null) || (lastTime.LocalID == 0))
            {
                // Nothing in the database yet, load it
                ConfigModel newConfig = new ConfigModel();
                newConfig.LocalID = 1;
                newConfig.LastUpdatedDate = new DateTime(1900, 1, 1);
                App.ObservationDatabase.SaveTableItem(newConfig);
                lastConfigUpdate = newConfig.LastUpdatedDate;
            }
            else
            {
                lastConfigUpdate = lastTime.LastUpdatedDate;
            }

            #region Get ObservationIDs for Facets
            UserShortDetails details = App.ObservationDatabase.GetFirstTableItem<UserShortDetails>();
            // The two updates run side by side on the thread pool.
            List<Task> tasks = new List<Task>();

            // Make sure we have the Branchkey before we kick of these tasks
            string branchKey = branches[selectedBranchIndex].BranchKey;

            // Update all the observations for this pupil
            tasks.Add(Task.Run(async () =>
            {
                try
                {
                    // details is read inside the try, so a missing user row is posted as an error
                    // here instead of stopping the refresh.
                    await obHelper.GetAllObservationIDsForUser(details.UserGUID, branchKey);
                }
                catch (System.Exception exc)
                {
                    ErrorHelper.PostError("Error running GetAllObservationIDsForUser: " + exc.Message.ToString());
                }
            }));

            // Check if we've got updates for the observations
            tasks.Add(Task.Run(async () =>
            {
                try
                {
                    // Passes the stored last-update date as lastConfigUpdate; this method does not
                    // change the stored date.
                    await obHelper.GetObservationActivityForUser(branchKey, lastConfigUpdate, details.UserGUID);
                }
                catch (System.Exception exc)
                {
                    ErrorHelper.PostError("Error running GetObservationActivityForUser: " + exc.Message.ToString());
                }
            }));

            // Each task catches its own errors, so WhenAll normally completes; the catch below
            // logs any remaining failure with the combined task status, and the refresh still goes
            // on to the first page.
            Task allTasks = Task.WhenAll(tasks);
            try
            {
                // The first page is built only after the ID and activity updates have finished.
                await allTasks;
            }
            catch (System.Exception ex)
            {
                ErrorHelper.PostError("Error - Tasks did not complete: Status: " + allTasks.Status.ToString() + " - " + ex.Message.ToString());
            }
            #endregion
            // The first page loads after the background updates, then the guard and the spinner
            // are cleared.
            await FillDisplayList();
            StopRefreshHomeView = false;
            Refreshing = false;
        }
        /// <summary>
        /// Stamps the config row with the device's local time and saves it.
        /// </summary>
        private void UpdateConfigWithLatestDate(ConfigModel config)
        {
            config.LastUpdatedDate = System.DateTime.Now;
            App.ObservationDatabase.UpdateTableItem(config);
        }
        /// <summary>
        /// Rebuilds DisplayObservations from the shared static list in its stored order, in place,
        /// so the bound collection object stays the same.
        /// </summary>
        public void RefreshPage()
        {
            DisplayObservations.Clear();
            foreach (DisplayObservation obs in allObservations)
            {
                DisplayObservations.Add(obs);
            }
        }
        private List<int> GetUpdatedObservationIds()
        {
            List<int> updatedObservations = new List<int>();

            return updatedObservations;
        }
        /// <summary>
        /// Raises PropertyChanged with the given name when a handler is attached; with none
        /// attached the call does nothing.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
