// Plain stand-in of the device side of Xamarin.Essentials: Platform.Init, called by the Android head.
namespace Xamarin.Essentials
{
    public static class Platform
    {
        // Takes object so that this library does not depend on the Android stand-in; the head's
        // call Platform.Init(this, savedInstanceState) binds to it. There is nothing to set up here.
        public static void Init(object activity, object bundle)
        {
        }
    }
}
