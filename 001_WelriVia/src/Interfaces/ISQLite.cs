/*
 * Platform contract that supplies the SQLiteConnection used for local storage.
 */
using SQLite;

namespace WelriVia.Interfaces
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection();
    }
}
