/*
 * Image entry with a type id, a source string, thumbnail bytes and a file name.
 */
namespace WelriVia.Models
{
    public class ObservationImage
    {
        public int TypeId { get; set; }

        public string Source { get; set; }
        public byte[] ThumbSource { get; set; }

        public string File { get; set; }

    }
}
