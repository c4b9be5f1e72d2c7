using Android.App;
using Android.Widget;
using WelriVia.Droid;
using WelriVia.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(ToastMessages))]
namespace WelriVia.Droid
{
    /// <summary>
    /// Shows the message as a short Android toast.
    /// </summary>
    public class ToastMessages : IToastMessages
    {
        public void ToastAlert(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Short).Show();
        }
    }
}
