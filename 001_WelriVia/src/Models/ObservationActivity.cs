/*
 * Pairs an observation id with a pupil id; it carries no SQLite key attributes.
 */
namespace WelriVia.Models
{
    public class ObservationActivity
    {
        public int ObservationActivity_ObservationID { get; set; }

        public int ParentPupil_PupilID { get; set; }
    }
}
