/*
 * Local SQLite row for one like on an observation, recording the pupil plus the liking user's id
 * and name.
 */
namespace WelriVia.Models
{
    public class ObservationLike
    {
        #region<<Properties>>

        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalID { get; set; }

        public int LikeID { get; set; }

        public int ObsID { get; set; }

        public int PupilID { get; set; }

        public int UserID { get; set; }

        public string UserName { get; set; }

        #endregion<<Properties>>
    }
}
