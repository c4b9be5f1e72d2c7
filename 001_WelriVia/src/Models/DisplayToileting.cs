namespace WelriVia.Models
{
    /// <summary>
    /// Display toileting
    /// </summary>
    public class DisplayToileting
    {
        #region <<Properties>>

        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>The time.</value>
        public string Time { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public string Status { get; set; }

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
