namespace WelriVia.Models
{
    /// <summary>
    /// Display Accident Model
    /// </summary>
    public class DisplayAccident
    {
        #region <<Properties>>

        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>The time.</value>
        public string Time { get; set; }

        /// <summary>
        /// Gets or sets the details.
        /// </summary>
        /// <value>The details.</value>
        public string Details { get; set; }

        /// <summary>
        /// Gets or sets the treatment.
        /// </summary>
        /// <value>The treatment.</value>
        public string Treatment { get; set; }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        /// <value>The comment.</value>
        public string Comment { get; set; }

        /// <summary>
        /// Gets or sets the maximum width of the screen.
        /// </summary>
        /// <value>The maximum width of the screen.</value>
        public int ScreenMaxWidth { get; set; }
        #endregion <<Properties>>
    }
}
