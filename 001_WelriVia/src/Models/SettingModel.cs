/*
 * One settings entry: image source, title and description text.
 */
namespace WelriVia.Models
{
    public class SettingModel
    {
        public string SettingImageSource { get; set; }

        public string SettingTitle { get; set; }

        public string SettingDesc { get; set; }
    }
}
