/*
 * Local SQLite row for one next step set on an observation for a pupil.
 */
using System;

namespace WelriVia.Models
{
    public class ObservationNextStep
    {
        #region<<Properties>>

        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalID { get; set; }

        public int NSID { get; set; }

        public int NSPupilID { get; set; }

        public int NSObID { get; set; }

        public DateTime NSDate { get; set; }

        /// <summary>
        /// Nullable, so a step with no completion date stores null; nothing here ties it to
        /// NSComplete.
        /// </summary>
        public DateTime? NSCompleteDate { get; set; }

        public string NSText { get; set; }

        public bool NSComplete { get; set; }

        #endregion<<Properties>>
    }
}
