// Plain stand-in of the device's push service: no push service can be had here, so the device gets
// a token of its own and the hub keeps and prints the tags a token is subscribed to.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PushNotifications
{
    public static class PushService
    {
        /// <summary>The device's push token; null while the device has none.</summary>
        public static string Token { get; set; } = Guid.NewGuid().ToString("N");

        /// <summary>The tags each token is subscribed to.</summary>
        public static Dictionary<string, string[]> Subscriptions { get; } = new Dictionary<string, string[]>();

        public static Task<bool> RegisterAsync(string token, string[] tags)
        {
            Subscriptions[token] = tags;
            Console.WriteLine("PUSH " + token + " subscribed to " + string.Join(", ", tags));
            return Task.FromResult(true);
        }
    }
}
