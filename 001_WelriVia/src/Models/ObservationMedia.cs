/*
 * Local SQLite row for one media item under an observation detail, with its type id, thumbnail
 * path and source, and main file path.
 */
namespace WelriVia.Models
{
    public class ObservationMedia
    {
        #region<<Properties>>

        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalID { get; set; }

        public int ObDetailID { get; set; }

        public int MediaID { get; set; }

        public int MediaTypeID { get; set; }

        public string MediaThumbPath { get; set; }

        public string MediaThumbSource { get; set; }

        public string MainPath { get; set; }

        #endregion<<Properties>>

    }
}
