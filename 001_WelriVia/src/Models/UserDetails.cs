/*
 * SQLite row for a user's title, names, email, password, PIN and email/notification choices, keyed
 * by an auto-incremented LocalId that the database assigns on insert.
 */
namespace WelriVia.Models
{
    public class UserDetails
    {

        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int LocalId { get; set; }

        public string Title { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        public string Password { get; set; }

        public bool ReceiveEmails { get; set; }

        public bool ReceiveNotifications { get; set; }

        public string Pin { get; set; }
    }
}
