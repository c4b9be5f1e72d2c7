/*
 * One toileting status with its ids, text, key and a CSS class name for styling.
 */
namespace WelriVia.Models
{
    public class ToiletingStatus
    {
        public int Status_ID { get; set; }

        public int Toileting_ID { get; set; }

        public int ToiletingDetails_ID { get; set; }

        public string Status { get; set; }

        public string StatusKey { get; set; }

        public string StatusCssClass { get; set; }
    }
}
