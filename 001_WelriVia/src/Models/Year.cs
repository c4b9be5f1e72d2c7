/*
 * A display year with a leap-year flag that callers must set; nothing here computes it.
 */
namespace WelriVia.Models
{
    public class Year
    {
        public int DisplayYear { get; set; }
        public bool IsLeapYear { get; set; }
    }
}
