/*
 * Subscribes the device to push notifications: it builds one tag per locally stored branch from
 * the stored user's GUID and passes the tags to the platform notification hub. A single shared
 * instance is created lazily.
 */
using WelriVia.Interfaces;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Collections.Generic;
using WelriVia.Models;

namespace WelriVia.Services
{
    class NotificationService
    {
        /// <summary>
        /// Volatile so the double-checked lock in Instance never hands another thread a half-built
        /// object.
        /// </summary>
        static volatile NotificationService instance;
        static object syncRoot = new object();
        public static NotificationService Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new NotificationService();
                        }
                    }
                }
                return instance;
            }
        }

        public async Task SubscribeForNotification()
        {
            var notificationHub = DependencyService.Get<INotificationHub>();
            // Skips subscribing while the platform has no notification token.
            if (!string.IsNullOrWhiteSpace(notificationHub.GetTokenForNotification()))
            {
                var branches = App.ObservationDatabase.GetAllTableItems<Branch>();
                var userDetails = App.ObservationDatabase.GetFirstTableItem<UserShortDetails>();
                List<string> tagsList = new List<string>();
                foreach (var item in branches)
                {
                    // One tag per branch, e.g. branch 7 and GUID abc give "user_7_ABC";
                    // upper-casing yields the same tag whatever case is stored.
                    string nhID = "user_" + item.BranchID + "_" + userDetails.UserGUID.ToUpperInvariant();
                    // Duplicate branch ids would otherwise add the same tag twice.
                    if (tagsList.Contains(nhID) == false)
                        tagsList.Add(nhID);
                }
                await notificationHub.SubscribeForNotifications(tagsList.ToArray());
            }
        }
    }
}
