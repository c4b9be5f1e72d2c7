/*
 * One configuration key and its value, both kept as plain strings.
 */
namespace WelriVia.Models
{
    public class ConfigKeyDownloaded
    {
        public string Config_Key { get; set; }
        public string Config_Value { get; set; }
    }
}
