/*
 * Platform contract for getting a notification token and subscribing under given tags.
 */
using System.Threading.Tasks;

namespace WelriVia.Interfaces
{
    public interface INotificationHub
    {
        string GetTokenForNotification();
        Task<bool> SubscribeForNotifications(params string[] tags);
    }
}
