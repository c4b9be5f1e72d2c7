namespace WelriVia.Models
{
    /// <summary>
    /// Title model
    /// </summary>
    public class Title
    {
        #region <<Properties>>
        /// <summary>
        /// Gets or sets the title display.
        /// </summary>
        /// <value>The title display.</value>
        public string TitleDisplay { get; set; }
        #endregion <<Properties>>


    }
}
