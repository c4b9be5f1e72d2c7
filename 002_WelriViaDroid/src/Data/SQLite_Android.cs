/*
 * Opens the app's SQLite database file in the personal folder and is registered as the platform
 * service behind the shared ISQLite interface.
 */
using System;
using System.IO;
using WelriVia.Droid.Data;
using WelriVia.Interfaces;
using SQLite;

[assembly: Xamarin.Forms.Dependency(typeof(SQLite_Android))]
namespace WelriVia.Droid.Data
{
    public class SQLite_Android : ISQLite
    {
        public SQLiteConnection GetConnection()
        {
            var sqliteFilename = "TormeRixDevDataTest3.db3"; 
            try
            {
                string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal); 
                var path = Path.Combine(documentsPath, sqliteFilename);

                // With sqlite-net, the true argument stores DateTime values as ticks.
                var conn = new SQLiteConnection(path, true);

                return conn;
            }
            catch { }

            // Any failure while building the path or opening the file falls through to a
            // connection opened on the literal relative path "No path".
            return new SQLiteConnection("No path", true);
        }
    }
}
