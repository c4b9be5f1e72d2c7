using System;

namespace WelriVia.Models
{
    /// <summary>
    /// Model class for the toilet
    /// </summary>
    public class Toileting
    {

        #region<<Properties>>

        /// <summary>
        /// Gets or sets the toileting_ i.
        /// </summary>
        /// <value>The toileting_ i.</value>
        public int Toileting_ID { get; set; }

        /// <summary>
        /// Gets or sets the toileting_ pupil i.
        /// </summary>
        /// <value>The toileting_ pupil i.</value>
        public int Toileting_PupilID { get; set; }

        /// <summary>
        /// Gets or sets the toileting_ date.
        /// </summary>
        /// <value>The toileting_ date.</value>
        public DateTime Toileting_Date { get; set; }

        /// <summary>
        /// Gets or sets the toileting_ time.
        /// </summary>
        /// <value>The toileting_ time.</value>
        public string Toileting_Time { get; set; }

        /// <summary>
        /// Gets or sets the toileting_ staff i.
        /// </summary>
        /// <value>The toileting_ staff i.</value>
        public int Toileting_StaffID { get; set; }

        /// <summary>
        /// Gets or sets the toileting_ comment.
        /// </summary>
        /// <value>The toileting_ comment.</value>
        public string Toileting_Comment { get; set; }

        /// <summary>
        /// Gets or sets the toileting_ detail i.
        /// </summary>
        /// <value>The toileting_ detail i.</value>
        public int Toileting_DetailID { get; set; }

        /// <summary>
        /// Gets or sets the maximum width of the screen.
        /// </summary>
        /// <value>The maximum width of the screen.</value>
        public int ScreenMaxWidth { get; set; }

        #endregion<<Properties>>


    }
}
