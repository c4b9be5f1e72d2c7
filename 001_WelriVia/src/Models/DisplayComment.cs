/*
 * Flat view of an observation comment for display, with its date as both DateTime and a
 * preformatted string, plus a remove-icon flag and a width value for layout.
 */
using System;

namespace WelriVia.Models
{
    public class DisplayComment
    {
        #region<<Properties>>
        public int CommID { get; set; }

        public int CommObID { get; set; }

        public DateTime CommDate { get; set; }
        /// <summary>
        /// Set on its own, apart from CommDate; nothing in this class keeps the two in step.
        /// </summary>
        public string CommDateStr { get; set; }
        public string CommUserName { get; set; }

        public int CommPupilID { get; set; }

        public string Comment { get; set; }

        public string CommUserGuid { get; set; }

        public bool ShowRemoveIcon { get; set; }

        public int sqliteID { get; set; }

        public string CommPupilName { get; set; }

        public int CommMaxWidth { get; set; }

        #endregion<<Properties>>
    }
}
