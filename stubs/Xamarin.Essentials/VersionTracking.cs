// Plain stand-in of the device side of Xamarin.Essentials: VersionTracking, with a fixed
// installed version.
namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        public static void Track()
        {
        }

        public static string CurrentVersion => "1.0.0";
    }
}
