/*
 * Local SQLite row keeping a title and comment text under an auto-assigned LocalID.
 */
namespace WelriVia.Models
{
    public class UnfinishedObservation
    {
        #region<<Properties>>

        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalID { get; set; }

        public string Title { get; set; }

        public string Comment { get; set; }

        #endregion<<Properties>>

    }
}
