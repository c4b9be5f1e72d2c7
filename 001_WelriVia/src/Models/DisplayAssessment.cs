namespace WelriVia.Models
{
    /// <summary>
    /// Display assessment
    /// </summary>
    public class DisplayAssessment
    {
        #region <<Properties>>

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>The date.</value>
        public string Date { get; set; }

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>The code.</value>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the colour.
        /// </summary>
        /// <value>The colour.</value>
        public string Colour { get; set; }
        #endregion <<Properties>>
    }
}
