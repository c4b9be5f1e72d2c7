namespace WelriVia.Models
{
    /// <summary>
    /// Display next steps
    /// </summary>
    public class DisplayNextStep
    {

        #region<<Properties>>

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>The date.</value>
        public string Date { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the complete.
        /// </summary>
        /// <value>The complete.</value>
        public bool Complete { get; set; }

        #endregion<<Properties>>
    }
}
