// Plain stand-in of the device side of Xamarin.Essentials: DeviceDisplay, a fixed 1080x1920
// phone screen at density 2.625.
namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2.625);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double density)
        {
            Width = width;
            Density = density;
        }

        // Width in pixels.
        public double Width { get; }

        public double Density { get; }
    }
}
