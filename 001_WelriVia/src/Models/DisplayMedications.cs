namespace WelriVia.Models
{
    /// <summary>
    /// Display medication
    /// </summary>
    public class DisplayMedications
    {
        #region <<Properties>>

        /// <summary>
        /// Gets or sets the medication.
        /// </summary>
        /// <value>The medication.</value>
        public string Medication { get; set; }

        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>The time.</value>
        public string Time { get; set; }

        /// <summary>
        /// Gets or sets the amount.
        /// </summary>
        /// <value>The amount.</value>
        public string Amount { get; set; }

        /// <summary>
        /// Gets or sets the maximum width of the screen.
        /// </summary>
        /// <value>The maximum width of the screen.</value>
        public int ScreenMaxWidth { get; set; }
        #endregion <<Properties>>

    }
}
