/*
 * Local SQLite row for one text detail of an observation, tied to it by ObID and to a pupil by
 * PupilId.
 */
namespace WelriVia.Models
{
    public class ObservationDetails
    {
        #region<<Properties>>

        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalID { get; set; }

        public int ObDetailID { get; set; }

        public int ObID { get; set; }

        public string ObDetail { get; set; }

        public int PupilId { get; set; }

        #endregion<<Properties>>
    }
}
