using System;

namespace WelriVia.Models
{
    /// <summary>
    /// Model for the accidents
    /// </summary>
    public class Accidents
    {
        #region<<Properties>>

        /// <summary>
        /// Gets or sets the accident_ i.
        /// </summary>
        /// <value>The accident_ i.</value>
        public int Accident_ID { get; set; }

        /// <summary>
        /// Gets or sets the accident_ pupil i.
        /// </summary>
        /// <value>The accident_ pupil i.</value>
        public int Accident_PupilID { get; set; }

        /// <summary>
        /// Gets or sets the accident_ date.
        /// </summary>
        /// <value>The accident_ date.</value>
        public DateTime Accident_Date { get; set; }

        /// <summary>
        /// Gets or sets the accident_ time.
        /// </summary>
        /// <value>The accident_ time.</value>
        public string Accident_Time { get; set; }

        /// <summary>
        /// Gets or sets the accident_ detail.
        /// </summary>
        /// <value>The accident_ detail.</value>
        public string Accident_Detail { get; set; }

        /// <summary>
        /// Gets or sets the accident_ treatment.
        /// </summary>
        /// <value>The accident_ treatment.</value>
        public string Accident_Treatment { get; set; }

        /// <summary>
        /// Gets or sets the accident_ comment.
        /// </summary>
        /// <value>The accident_ comment.</value>
        public string Accident_Comment { get; set; }

        /// <summary>
        /// Gets or sets the accident_ detail i.
        /// </summary>
        /// <value>The accident_ detail i.</value>
        public int Accident_DetailID { get; set; }

        /// <summary>
        /// Gets or sets the maximum width of the screen.
        /// </summary>
        /// <value>The maximum width of the screen.</value>
        public int ScreenMaxWidth { get; set; }

        #endregion<<Properties>>

    }
}
