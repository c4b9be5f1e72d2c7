using System.ComponentModel;
using SQLite;
using System.Collections.ObjectModel;

namespace WelriVia.Models
{
    //this is used for display on the observation pages
    //it is mostly fed by the local database list of observations, but buttons dispalying liked etc.. are local only
    //observations are mostly added via a button click so the Observation model won't show up in an inotify
    public class DisplayObservation : INotifyPropertyChanged
    {

        //these are all the fields set from the Observation model 
        [PrimaryKey, AutoIncrement]
        public int LocalID { get; set; }
        /// <summary>
        /// ObsID is separate from LocalID. SQLite assigns LocalID on insert because it is the
        /// auto-increment primary key.
        /// </summary>
        public int ObsID { get; set; }
        public int NIncrement { get; set; }
        public string ObsPupilName { get; set; }
        public int ObsPupilID { get; set; }
        public string ObsDate { get; set; }
        public string ObsTitle { get; set; }
        public string ObsAuthor { get; set; } 
        public string ObsClass { get; set; }
        public string DisplayDetail { get; set; } //this used to be called Notes, changed to avoid confusion with notes/comments
        public string Image1Source { get; set; }
        public string Image2Source { get; set; }
        public string Image3Source { get; set; }
        public int ImageHeight { get; set; }    //used on detail pages
        public int TypeID { get; set; } //1 = learning journey, 2 = next step, 3 = assessment

        private ObservableCollection<ObservationComment> comments = new ObservableCollection<ObservationComment>();
        /// <summary>
        /// Adding or removing comments updates bound lists through the collection's own events.
        /// This setter fires only when the whole collection is replaced.
        /// </summary>
        public ObservableCollection<ObservationComment> Comments //this is a list<> of Comment in the Observation model but it wouldn't refresh when adding so I wrote my own class, DisplayComment, instead
        {
            get { return comments; }
            set
            {
                comments = value;
                OnPropertyChanged("Comments");
            }
        }

        private ObservableCollection<DisplayComment> commentsToDisplay = new ObservableCollection<DisplayComment>();
        /// <summary>
        /// This starts as an empty collection, so views can bind before any comments are loaded.
        /// </summary>
        public ObservableCollection<DisplayComment> CommentsToDisplay { //this was needed to show members name, I couldn't get it to show in DisplayObservation.Comments so have added this instead
            get { return commentsToDisplay; }
            set
            {
                commentsToDisplay = value;
                OnPropertyChanged("CommentsToDisplay");
            }
        }

        //this is the inotifypropertychanged for the listview with comments - on the main obs page it's changed to zero, on the detail page it is larger
        private int commentListHeight;
        public int CommentListHeight
        {
            get { return commentListHeight; }
            set
            {
                commentListHeight = value;
                OnPropertyChanged("CommentListHeight");
            }
        }

        //used on the observation detail page to decide whether to display the list view or not
        public bool HasComments { get; set; }

        private string commentButtonText;
        //text to display in the 'see X comments' button - this can be inotify as it is a pain to set/clear on other properties being searched on
        public string CommentButtonText
        {
            get { return commentButtonText; }
            set
            {
                commentButtonText = value;
                OnPropertyChanged("CommentButtonText");
            }
        }

        private string likeString;  //number of likes, inotify
        /// <summary>
        /// The likes are held as text, not a number, so the count must be formatted before it is
        /// assigned here.
        /// </summary>
        public string LikesString
        {
            get
            {
                return likeString;
            }
            set
            {
                likeString = value;
                OnPropertyChanged("LikesString");
            }
        }
        /// <summary>
        /// LikedByUser raises no notification, so changing it alone will not restyle the button.
        /// Set LikeButtonImage and LikeTextColour along with it.
        /// </summary>
        public bool LikedByUser { get; set; }  //this is true if the user/parent has clicked the like button

        private string likeButtonImage;    //inotify to change the background colour and text to green/grey
        public string LikeButtonImage
        {
            get
            {
                return likeButtonImage;
            }
            set
            {
                likeButtonImage = value;
                OnPropertyChanged("LikeButtonImage");
            }
        }
        /// <summary>
        /// These do not notify, so set them before the observation is shown. Later changes stay
        /// hidden until the item is bound again.
        /// </summary>
        public string NextStepImage { get; set; }    //although local only, these don't need to be inotify
        public string NextStepTextColour { get; set; }
        public bool NextStepsAdded { get; set; }        //hides the next steps area if false
        public string AssessmentImage { get; set; }
        public string AssessmentTextColour { get; set; }
        public bool AssessmentAdded { get; set; }         //hides the assessment area if false

        private string likeButtonTextColour;
        public string LikeTextColour   //this affects the 'Liked' text colour rather than the background colour     
        {
            get
            {
                return likeButtonTextColour;
            }
            set
            {
                likeButtonTextColour = value;
                OnPropertyChanged("LikeTextColour");
            }
        }
        public bool DisplayOverflow { get; set;  }    //if liked by parent and observed by staff member, display overflow button
        public bool AssessmentsAdded { get; set; }    //hides the outcomes area if false
        public bool ShowComments { get; set; } //used to direct the go to comments button to either go to comments on the detail page or show comments all on the same page
        public string DisplayString { get; set; } //used for messages such as 'You have 3 new assessments'

        private string commentToAdd;
        public string CommentToAdd
        {//inotify, required to reset the comment after the database is updated adn to disable/enable the button
            get
            {
                return commentToAdd;
            }
            set
            {
                commentToAdd = value;
                OnPropertyChanged("CommentToAdd");
            }
        }
        /// <summary>
        /// This raises no notification, so a new comment will not refresh this preview until the
        /// item is bound again.
        /// </summary>
        public string LatestComment { get; set; }    //comment, maximum of 40 letters

        /// <summary>
        /// Writing this public field directly bypasses the notification in NumberOfComments.
        /// </summary>
        public string numberOfComments;
        /// <summary>
        /// The text comes preformatted, so the singular or plural wording is chosen by the code
        /// that sets it.
        /// </summary>
        public string NumberOfComments  //test 'X comments' used to display the plurals
        {
            get
            {
                return numberOfComments;
            }
            set
            {
                numberOfComments = value;
                OnPropertyChanged("NumberOfComments");
            }
        }
        public long LatestUpdateDate { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property names are passed as string literals and must match exactly. If a property is
        /// renamed without updating its string, that binding silently stops refreshing.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
