namespace WelriVia.Models
{
    /// <summary>
    /// Model for the day
    /// </summary>
    public class Day
    {
        #region<<Properties>>
        /// <summary>
        /// Gets or sets the number day.
        /// </summary>
        /// <value>The number day.</value>
        public int NumberDay { get; set; }

        /// <summary>
        /// Gets or sets the display day.
        /// </summary>
        /// <value>The display day.</value>
        public string DisplayDay { get; set; }

        #endregion<<Properties>>
    }
}
