/*
 * Local SQLite row linking one observation id to one pupil id.
 */
namespace WelriVia.Models
{
    public class ObservationPupil
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalId { get; set; }

        public int ObsID { get; set; }

        public int PupilID { get; set; }

    }
}
