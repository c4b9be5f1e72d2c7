/*
 * The assembly attribute registers this class with DependencyService as the Android
 * INotificationHub. Both methods pass straight through to PushService.
 */
using System.Threading.Tasks;
using PushNotifications;
using WelriVia.Droid;
using WelriVia.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(NotificationHub))]
namespace WelriVia.Droid
{
    /// <summary>
    /// Subscribes the device's push token to the given tags.
    /// </summary>
    public class NotificationHub : INotificationHub
    {
        public string GetTokenForNotification()
        {
            return PushService.Token;
        }

        /// <summary>
        /// Registers whatever PushService.Token holds at the moment of the call.
        /// </summary>
        public Task<bool> SubscribeForNotifications(params string[] tags)
        {
            return PushService.RegisterAsync(PushService.Token, tags);
        }
    }
}
