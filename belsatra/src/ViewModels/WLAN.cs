/*
 * Holds two settable strings, ssid and Key, with no validation.
 */
namespace belsatra.ViewModels
{
    public class WLAN
    {
        public string ssid { get; set; }
        public string Key { get; set; }

    }
}
