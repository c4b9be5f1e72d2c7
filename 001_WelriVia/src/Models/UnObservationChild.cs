/*
 * Local SQLite row holding one child id with its branch id, keyed by an auto-assigned LocalID.
 */
namespace WelriVia.Models
{
    public class UnObservationChild
    {
        #region<<Properties>>

        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalID { get; set; }

        public int ChildID { get; set; }

        public int BranchID { get; set; }

        #endregion<<Properties>>
    }
}
