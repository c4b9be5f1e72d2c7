/*
 * Holds one branch's numeric id, string key, display name and thumbnail image bytes.
 */
namespace WelriVia.Models
{
    public class Branch
    {
        public int BranchID { get; set; }

        public string BranchKey { get; set; }

        public string BranchFriendlyName { get; set; }

        public byte[] BranchThumbnail { get; set; }
    }
}
