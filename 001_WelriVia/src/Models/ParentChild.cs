/*
 * Links a user, by GUID string, to one pupil id.
 */
namespace WelriVia.Models
{
    public class ParentChild
    {
        public string UserGUID { get; set; }

        public int PupilID { get; set; }
    }
}
