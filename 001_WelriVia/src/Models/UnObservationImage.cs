/*
 * Local SQLite row for one media file path, with flags marking it as video or audio; both may be
 * false.
 */
namespace WelriVia.Models
{
    public class UnObservationImage
    {
        #region<<Properties>>

        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalID { get; set; }

        public string MainPath { get; set; }

        public bool IsVideo { get; set; }

        public bool IsAudio { get; set; }

        #endregion<<Properties>>
    }
}
