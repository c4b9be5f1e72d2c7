/*
 * Compact SQLite user record holding GUID, names, title, PIN code, email and password, with an
 * auto-incremented local key.
 */
namespace WelriVia.Models
{
    public class UserShortDetails
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalId { get; set; }

        public string UserGUID { get; set; }

        public string UserFirstName { get; set; }

        public string UserLastName { get; set; }

        public string UserTitle { get; set; }

        public string PinCode { get; set; }

        public string Email { get; set; }

        public string Password { get; set; }
    }
}
