using System;

namespace WelriVia.Models
{
    /// <summary>
    /// Model for the bottle feeds
    /// </summary>
    public class BottleFeeds
    {
        #region<<Properties>>

        /// <summary>
        /// Gets or sets the bottle_ feed_ i.
        /// </summary>
        /// <value>The bottle_ feed_ i.</value>
        public int BottleFeed_ID { get; set; }

        /// <summary>
        /// Gets or sets the bottle_ feed_ pupil i.
        /// </summary>
        /// <value>The bottle_ feed_ pupil i.</value>
        public int BottleFeed_PupilID { get; set; }

        /// <summary>
        /// Gets or sets the bottle_ feed_ date.
        /// </summary>
        /// <value>The bottle_ feed_ date.</value>
        public DateTime BottleFeed_Date { get; set; }

        /// <summary>
        /// Gets or sets the bottle_ feed_ time.
        /// </summary>
        /// <value>The bottle_ feed_ time.</value>
        public string BottleFeed_Time { get; set; }

        /// <summary>
        /// Gets or sets the bottle_ feed_ amount given i.
        /// </summary>
        /// <value>The bottle_ feed_ amount given i.</value>
        public int BottleFeed_AmountGivenID { get; set; }

        /// <summary>
        /// Gets or sets the bottle_ feed_ amount given.
        /// </summary>
        /// <value>The bottle_ feed_ amount given.</value>
        public string BottleFeed_AmountGiven { get; set; }

        /// <summary>
        /// Gets or sets the bottle_ feed_ comment.
        /// </summary>
        /// <value>The bottle_ feed_ comment.</value>
        public string BottleFeed_Comment { get; set; }

        /// <summary>
        /// Gets or sets the bottle_ feed_ detail i.
        /// </summary>
        /// <value>The bottle_ feed_ detail i.</value>
        public int BottleFeed_DetailID { get; set; }

        /// <summary>
        /// Gets or sets the maximum width of the screen.
        /// </summary>
        /// <value>The maximum width of the screen.</value>
        public int ScreenMaxWidth { get; set; }

        #endregion<<Properties>>

    }
}
