/*
 * SQLite row for one media item not yet saved with an observation, holding IDs, thumbnail path and
 * source, and main path, keyed by an auto-incremented LocalID.
 */
namespace WelriVia.Models
{
    public class UnsavedObservationMedia
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalID { get; set; }

        public int MediaID { get; set; }
        public int MediaTypeID { get; set; }
        public string MediaThumbPath { get; set; }
        public string MediaThumbSource { get; set; }
        public string MainPath { get; set; }
    }
}
