using System;

namespace WelriVia.Models
{
    /// <summary>
    /// Model Class for the sleeping
    /// </summary>
    public class Sleeping
    {

        #region<<Properties>>

        /// <summary>
        /// Gets or sets the sleeping_ i.
        /// </summary>
        /// <value>The sleeping_ i.</value>
        public int Sleeping_ID { get; set; }

        /// <summary>
        /// Gets or sets the sleeping_ pupil i.
        /// </summary>
        /// <value>The sleeping_ pupil i.</value>
        public int Sleeping_PupilID { get; set; }

        /// <summary>
        /// Gets or sets the sleeping_ date.
        /// </summary>
        /// <value>The sleeping_ date.</value>
        public DateTime Sleeping_Date { get; set; }

        /// <summary>
        /// Gets or sets the sleeping_ start time.
        /// </summary>
        /// <value>The sleeping_ start time.</value>
        public string Sleeping_StartTime { get; set; }

        /// <summary>
        /// Gets or sets the sleeping_ end time.
        /// </summary>
        /// <value>The sleeping_ end time.</value>
        public string Sleeping_EndTime { get; set; }

        /// <summary>
        /// Gets or sets the sleeping_ comment.
        /// </summary>
        /// <value>The sleeping_ comment.</value>
        public string Sleeping_Comment { get; set; }

        /// <summary>
        /// Gets or sets the sleeping_ detail i.
        /// </summary>
        /// <value>The sleeping_ detail i.</value>
        public int Sleeping_DetailID { get; set; }

        /// <summary>
        /// Gets or sets the maximum width of the screen.
        /// </summary>
        /// <value>The maximum width of the screen.</value>
        public int ScreenMaxWidth { get; set; }

        #endregion<<Properties>>
    }
}
