namespace WelriVia.Models
{
    /// <summary>
    /// Month model
    /// </summary>
    public class Month
    {
        #region <<Properties>>

        /// <summary>
        /// Gets or sets the display month.
        /// </summary>
        /// <value>The display month.</value>
        public string DisplayMonth { get; set; }

        /// <summary>
        /// Gets or sets the number month.
        /// </summary>
        /// <value>The number month.</value>
        public int NumberMonth { get; set; }
        #endregion <<Properties>>

    }
}
