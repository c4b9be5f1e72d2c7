namespace WelriVia.Models
{
    /// <summary>
    /// Display Sleeping
    /// </summary>
    public class DisplaySleeping
    {
        #region <<Properties>>

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        /// <value>The start time.</value>
        public string StartTime { get; set; }

        /// <summary>
        /// Gets or sets the end time.
        /// </summary>
        /// <value>The end time.</value>
        public string EndTime { get; set; }

        /// <summary>
        /// Gets or sets the sleep comment.
        /// </summary>
        /// <value>The sleep comment.</value>
        public string SleepComment { get; set; }

        /// <summary>
        /// Gets or sets the maximum width of the screen.
        /// </summary>
        /// <value>The maximum width of the screen.</value>
        public int ScreenMaxWidth { get; set; }

        #endregion <<Properties>>

    }
}
