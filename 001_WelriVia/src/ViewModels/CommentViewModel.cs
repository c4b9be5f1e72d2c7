/*
 * Loads the comments of one observation from the local database into a bindable list of display
 * rows. It also posts a new comment to the remote service once for each child linked to the
 * observation, and removes a comment remotely and then locally. The constructor fills
 * CommentsToDisplay once and works out a width in device-independent units from the main display.
 * The submit and delete commands change that same collection and then send a MessagingCenter
 * message carrying the new row count, so a listening view can react. A row shows its remove icon
 * only when its user GUID matches the first stored UserShortDetails record, compared after
 * lowercasing both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using WelriVia.Interfaces;
using WelriVia.LanguageResources;
using WelriVia.Models;
using WelriVia.Services;
using WelriVia.Views;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace WelriVia.ViewModels
{
    /// <summary>
    /// View model for the comments screen of one observation, identified by the ID passed to the
    /// constructor.
    /// </summary>
    public class CommentViewModel : INotifyPropertyChanged
    {

        /// <summary>
        /// Raised through NotifyPropertyChanged by the setters that notify.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Used for the remote post and delete calls; local reads and writes go through
        /// App.ObservationDatabase instead.
        /// </summary>
        private DatabaseService database;
        private NavigationService navigationService;     
        private int currentObservationID;
        private int commentScreenWidth;
        private string numberOfComments;
        private string commentToAdd;

        /// <summary>
        /// Created at declaration, so the constructor's Clear and Add calls always have a
        /// collection to work on.
        /// </summary>
        ObservableCollection<DisplayComment> commentsToDisplay = new ObservableCollection<DisplayComment>();



    

        /// <summary>
        /// This setter raises no change notification, so a binding will not see later changes; the
        /// submit command reads this value to find the observation.
        /// </summary>
        public int CurrentObservationID
        {
            get { return currentObservationID; }
            set { currentObservationID = value; }
        }

        public int CommentScreenWidth
        {
            get { return commentScreenWidth; }
            set
            {
                commentScreenWidth = value;
                NotifyPropertyChanged("CommentScreenWidth");
            }
        }

        public string NumberOfComments
        {
            get { return numberOfComments; }
            set
            {
                numberOfComments = value;
                NotifyPropertyChanged("NumberOfComments");
            }
        }

        public string CommentToAdd
        {
            get { return commentToAdd; }
            set
            {
                commentToAdd = value;
                NotifyPropertyChanged("CommentToAdd");
            }
        }

        public ObservableCollection<DisplayComment> CommentsToDisplay
        {
            get { return commentsToDisplay; }
            set
            {
                commentsToDisplay = value;
                NotifyPropertyChanged("CommentsToDisplay");
            }
        }

        /// <summary>
        /// Builds the initial list from locally stored comments only; the constructor makes no
        /// remote call.
        /// </summary>
        public CommentViewModel(int obId)
        {
            database = new DatabaseService();
            navigationService = new NavigationService();

            CurrentObservationID = obId;
            CommentsToDisplay.Clear();
            UserShortDetails userDetails = App.ObservationDatabase.GetFirstTableItem<UserShortDetails>();
            ObservableCollection<ObservationComment> allComments =
                App.ObservationDatabase.GetAllObservationCommentsByObservationID(obId);
            
            // The pixel width is divided by density to get device-independent units, for example
            // 1080 pixels at density 3.0 gives 360.
            DisplayInfo mainDisplayInfo = DeviceDisplay.MainDisplayInfo;

            // Width (in pixels)
            var width = mainDisplayInfo.Width;

            // Screen density
            var density = mainDisplayInfo.Density;

            var screenWidth = width / density;
            // The cast truncates, so 1080 / 2.625 = 411.43 becomes 411; each row gets this value
            // as its maximum width.
            CommentScreenWidth = (int) screenWidth;
            foreach (ObservationComment oc in allComments)
            {
                // Dates are formatted day first, so 5 March shows as 05/03/yyyy.
                var comment = new DisplayComment
                {
                    CommDateStr = oc.CommDate.ToString("dd/MM/yyyy"),
                    CommUserName = oc.CommUserName,
                    CommPupilName = oc.CommPupilName,
                    Comment = oc.Comment,
                    CommID = oc.CommID,
                    CommUserGuid = oc.CommUserGuid,
                    ShowRemoveIcon = (userDetails.UserGUID.ToLower() == oc.CommUserGuid.ToLower()),
                    sqliteID = oc.LocalID,
                    CommObID = oc.CommObID,
                    CommMaxWidth = CommentScreenWidth
                };
                CommentsToDisplay.Add(comment);
            }
        }

        /// <summary>
        /// The getter builds a new Command on each access.
        /// </summary>
        public Command SubmitCommentCommand
        {
            get
            {
                return new Command(async () =>
                {
                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                    Observation currObservation =
                        App.ObservationDatabase.GetObservationByObservationID(CurrentObservationID);

                    // A null, empty or whitespace-only comment shows a toast and stops here,
                    // before any posting.
                    if (CommentToAdd == null || CommentToAdd.Trim() == "")
                    {
                        DependencyService.Get<IToastMessages>().ToastAlert(AppResources.EmptyCommentMessage);
                        return;
                    }

                    UserShortDetails userDetails =
                        App.ObservationDatabase.GetFirstTableItem<UserShortDetails>();
                    // Keeps -1 unless a post returns an ID; that returned value becomes CommID.
                    int voiceID = -1;
                    int isError = 0;
                    List<ObservationPupil> observationPupils =
                        App.ObservationDatabase.GetChildrenByObservationID(currObservation.ObID);
                    // The same text is posted once per linked child, so one submit can create
                    // several remote and local comments and several display rows.
                    foreach (ObservationPupil op in observationPupils)
                    {
                        Child opChild = new Child();
                        try
                        {
                            // An exception here, for example from the branch lookup, is caught by
                            // the outer handler and counted as an error for this child.
                            Branch currBranch = App.ObservationDatabase.GetBranchByBranchKey(currObservation.BranchKey);
                            int pupilId = 0;
                            // A failed child lookup is swallowed and leaves pupilId at 0, so that
                            // child is skipped silently instead of counting as an error.
                            try
                            {
                                opChild = App.ObservationDatabase.GetChildByPupilIDAndBranchID(op.PupilID,
                                    currBranch.BranchID);
                                pupilId = opChild.PupilID;
                            }
                            catch (Exception e)
                            {
                                pupilId = 0;
                            }

                            if (pupilId > 0)
                            {
                                // One dictionary is reused across the loop, and every key is
                                // overwritten for each child before the post.
                                parameters["VoiceComment"] = CommentToAdd;
                                parameters["ParentGUID"] = userDetails.UserGUID;
                                parameters["BranchKey"] = currObservation.BranchKey;
                                parameters["VoiceDate"] = DateTime.Now;
                                parameters["VoiceTypeID"] = 2;
                                parameters["VoicePupilID"] = op.PupilID;
                                parameters["VoiceObsID"] = currObservation.ObID;

                                // The ID returned by the service is stored as CommID on the local
                                // comment built below.
                                voiceID = await database.PostMyVoice(parameters);


                                var comment = new ObservationComment
                                {
                                    CommDate = DateTime.Now,
                                    Comment = CommentToAdd,
                                    CommObID = currObservation.ObID,
                                    CommPupilID = op.PupilID,
                                    CommUserName = userDetails.UserFirstName + " " + userDetails.UserLastName,
                                    CommPupilName = opChild.PupilFirstName + " " + opChild.PupilLastName,
                                    CommUserGuid = userDetails.UserGUID,
                                    CommID = voiceID
                                };
                                
                                // The comment is saved locally only after the remote post has
                                // returned.
                                App.ObservationDatabase.SaveTableItem(comment);

                          
                                // Unlike rows built from the database, a new row shows its remove
                                // icon only when CommID is positive as well as when the GUIDs
                                // match.
                                DisplayComment dc = new DisplayComment
                                {
                                    CommDateStr = comment.CommDate.ToString("dd/MM/yyyy"),
                                    CommUserName = comment.CommUserName,
                                    CommPupilName = comment.CommPupilName,
                                    Comment = comment.Comment,
                                    CommID = comment.CommID,
                                    CommUserGuid = comment.CommUserGuid,
                                    ShowRemoveIcon = comment.CommID > 0 ? (userDetails.UserGUID.ToLower() == comment.CommUserGuid.ToLower()) : false,
                                    sqliteID = comment.LocalID,
                                    CommObID = comment.CommObID,
                                    CommMaxWidth = CommentScreenWidth
                                };
                                CommentsToDisplay.Add(dc);
                            }
                        }
                        catch (Exception e)
                        {
                            // Errors are counted and the loop goes on, so the other children are
                            // still processed.
                            isError++;
                        }
                    }

                    // If any child failed, an alert is shown and the entered text is kept; rows
                    // already added for children that succeeded stay in the list.
                    if (isError > 0)
                    {
                        navigationService.DisplayAlert(AppResources.CommentPostError,
                            AppResources.CommentPostErrorMessage, AppResources.Close);
                        return;
                    }
                    // Clearing the entry and sending the message happen only when every child
                    // succeeded.
                    CommentToAdd = string.Empty;
               
                    // Sends the new row count to subscribers of "InsertComment".
                    MessagingCenter.Send<CommentViewModel, int>(this, "InsertComment", CommentsToDisplay.Count);
                });
            }
        }

        public Command DeleteCommentCommand
        {
            get
            {
                // The command parameter is the DisplayComment row whose remove icon was tapped.
                return new Command<DisplayComment>(async x =>
                {
                    // This local instance shadows the field for the rest of the lambda.
                    NavigationService navigationService = new NavigationService();
                    bool response = await navigationService.DisplayAlert(AppResources.RemoveCommentTitle,
                        AppResources.RemoveCommentMessage,
                        AppResources.Yes, AppResources.No);
                    if (response)
                    {
                        Observation currObservation =
                            App.ObservationDatabase.GetObservationByObservationID(x.CommObID);
                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                        parameters["BranchKey"] = currObservation.BranchKey;
                        parameters["VoiceID"] = x.CommID;

                        // The remote delete runs first; the local row is deleted only when the
                        // returned status is exactly "Success".
                        string status = await database.DeleteComment(parameters);
                        if (status == "Success")
                        {
                            App.ObservationDatabase.DeleteTableItem<ObservationComment>(x.sqliteID);
                            // Rather than removing one row, the whole list is rebuilt from the
                            // local database so that it matches what is stored.
                            CommentsToDisplay.Clear();

                            UserShortDetails userDetails =
                                App.ObservationDatabase.GetFirstTableItem<UserShortDetails>();
                            ObservableCollection<ObservationComment> allComments =
                                App.ObservationDatabase.GetAllObservationCommentsByObservationID(x.CommObID);
                            // Same mapping as the constructor, except that CommObID is taken from
                            // the deleted row.
                            foreach (ObservationComment oc in allComments)
                            {
                                var comment = new DisplayComment
                                {
                                    CommDateStr = oc.CommDate.ToString("dd/MM/yyyy"),
                                    CommUserName = oc.CommUserName,
                                    CommPupilName = oc.CommPupilName,
                                    Comment = oc.Comment,
                                    CommID = oc.CommID,
                                    CommUserGuid = oc.CommUserGuid,
                                    ShowRemoveIcon = (userDetails.UserGUID.ToLower() == oc.CommUserGuid.ToLower()),
                                    sqliteID = oc.LocalID,
                                    CommObID = x.CommObID,
                                    CommMaxWidth = CommentScreenWidth
                                };
                                CommentsToDisplay.Add(comment);
                            }

                            // Sends the remaining row count to subscribers of "DeleteComment".
                            MessagingCenter.Send<CommentViewModel, int>(this, "DeleteComment",
                                CommentsToDisplay.Count);
                        }
                        else
                        {
                            // On any other status both copies stay in place, and the list is left
                            // unchanged.
                            navigationService.DisplayAlert(AppResources.CommentRemoveErrorTitle,
                                AppResources.CommentRemoveErrorMessage, AppResources.Close);
                        }
                    }
                });
            }
        }

        public Command PageBackCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Pops the current page from the main page's navigation stack.
                    await Application.Current.MainPage.Navigation.PopAsync();
                });
            }
        }





        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe that happens between the null
        /// check and the call cannot cause a null invocation.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

    }

}
