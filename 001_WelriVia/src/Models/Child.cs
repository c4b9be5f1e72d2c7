/*
 * Describes one pupil with branch, class and thumbnail bytes; the full name is built on each read
 * and never stored.
 */
namespace WelriVia.Models
{
    public class Child
    {
        public int PupilID { get; set; }
        public int BranchID { get; set; }
        public string PupilFirstName { get; set; }
        public string PupilLastName { get; set; }
        public string ClassName { get; set; }
        public string PupilFullName
        {
            // Joins first and last name with one space; a null part formats as empty, so "Amy" and
            // null give "Amy ".
            get { return string.Format("{0} {1}", this.PupilFirstName, this.PupilLastName); }
        }
        public byte[] PupilThumbnail { get; set; }
    }
}
