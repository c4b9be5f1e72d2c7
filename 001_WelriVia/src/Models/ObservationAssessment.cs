/*
 * Local SQLite row for one assessment, linked to an observation through AssessObID, holding area,
 * category, level and outcome as text with abbreviations beside the full names.
 */
using System;

namespace WelriVia.Models
{
    public class ObservationAssessment
    {
        #region<<Properties>>

        /// <summary>
        /// Assigned by SQLite on insert, separate from AssessID.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalID { get; set; }

        public int AssessID { get; set; }

        public int AssessObID { get; set; }

        public DateTime AssessDate { get; set; }

        public string AssessArea { get; set; }

        public string AssessAreaAbbr { get; set; }

        public string AssessCategory { get; set; }

        public string AssessCategoryAbbr { get; set; }

        public string AssessLevel { get; set; }

        public string AssessOutcome { get; set; }

        public string AssessOutcomeCode { get; set; }

        /// <summary>
        /// Kept as an integer, unlike the text level and outcome fields.
        /// </summary>
        public int AssessAchievement { get; set; }

        #endregion<<Properties>>
    }
}
