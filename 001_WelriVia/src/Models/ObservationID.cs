/*
 * Local SQLite row linking an observation id to a pupil and branch, with a Downloaded flag and the
 * date held both as a string and as a DateTime.
 */
using System;

namespace WelriVia.Models
{
    public class ObservationID
    {
        #region<<Properties>>

        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalID { get; set; }

        public int EYFSPupilObservation_ObservationID { get; set; }

        public string BranchKey { get; set; }

        public int EYFSPupilObservation_PupilID { get; set; }

        public bool Downloaded { get; set; }

        public string EYFSObservation_Date { get; set; }

        public DateTime Date { get; set; }

        #endregion<<Properties>>
    }
}
