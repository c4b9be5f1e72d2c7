using System;

namespace WelriVia.Models
{
    /// <summary>
    /// Model for the medication
    /// </summary>
    public class Medication
    {
        #region<<Properties>>

        /// <summary>
        /// Gets or sets the medication_ i.
        /// </summary>
        /// <value>The medication_ i.</value>
        public int Medication_ID { get; set; }

        /// <summary>
        /// Gets or sets the medication_ pupil i.
        /// </summary>
        /// <value>The medication_ pupil i.</value>
        public int Medication_PupilID { get; set; }

        /// <summary>
        /// Gets or sets the medication_ name.
        /// </summary>
        /// <value>The medication_ name.</value>
        public string Medication_Name { get; set; }

        /// <summary>
        /// Gets or sets the medication_ date administered.
        /// </summary>
        /// <value>The medication_ date administered.</value>
        public DateTime Medication_DateAdministered { get; set; }

        /// <summary>
        /// Gets or sets the medication_ time.
        /// </summary>
        /// <value>The medication_ time.</value>
        public string Medication_Time { get; set; }

        /// <summary>
        /// Gets or sets the medication_ amount.
        /// </summary>
        /// <value>The medication_ amount.</value>
        public string Medication_Amount { get; set; }

        /// <summary>
        /// Gets or sets the medication_ parent signature.
        /// </summary>
        /// <value>The medication_ parent signature.</value>
        public string Medication_ParentSignature { get; set; }

        /// <summary>
        /// Gets or sets the medication administration_ i.
        /// </summary>
        /// <value>The medication administration_ i.</value>
        public int MedicationAdministration_ID { get; set; }

        /// <summary>
        /// Gets or sets the maximum width of the screen.
        /// </summary>
        /// <value>The maximum width of the screen.</value>
        public int ScreenMaxWidth { get; set; }

        #endregion<<Properties>>


    }
}
