/*
 * Local SQLite row for one comment on an observation, recording author name and GUID, pupil and
 * text.
 */
using System;

namespace WelriVia.Models
{
    public class ObservationComment
    {
        #region<<Properties>>

        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalID { get; set; }

        public int CommID { get; set; }

        public int CommObID { get; set; }

        public DateTime CommDate { get; set; }

        /// <summary>
        /// Built on each read from CommDate as two-digit day, month and year; each slash in the
        /// format becomes the current culture's date separator.
        /// </summary>
        public string CommDateStr
        {
            get { return this.CommDate.ToString("dd/MM/yy"); }
        }

        public string CommUserName { get; set; }

        public int CommPupilID { get; set; }

        public string CommPupilName { get; set; }

        public string Comment { get; set; }

        public string CommUserGuid { get; set; }

        #endregion<<Properties>>
    }
}
