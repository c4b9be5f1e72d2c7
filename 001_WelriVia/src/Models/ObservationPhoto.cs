/*
 * Local SQLite row for one photo under an observation detail, with its type id and thumbnail path.
 */
namespace WelriVia.Models
{
    public class ObservationPhoto
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalID { get; set; }

        public int ObsDetailID { get; set; }

        public int PhotoID { get; set; }

        public int PhotoTypeID { get; set; }

        public string PhotoThumbnailPath { get; set; }
    }
}
