/*
 * Local SQLite row for one observation, tying it to a pupil id and a branch key.
 */
using System;

namespace WelriVia.Models
{
    public class Observation
    {
        /// <summary>
        /// LocalId is assigned by SQLite on insert; ObID is plain data, so nothing here stops
        /// several rows from sharing one ObID.
        /// </summary>
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalId { get; set; }

        public int ObID { get; set; }

        public string Title { get; set; }

        public string Author { get; set; }

        public int TypeID { get; set; }

        public string ObClass { get; set; }

        public DateTime ObDate { get; set; }

        public string GroupDesc { get; set; }

        public bool Approved { get; set; }

        public int PupilId { get; set; }

        public int CIPCount { get; set; }

        public string BranchKey { get; set; }



    }
}
