/*
 * Runs the app on a simulated phone through Phone.Run, sometimes against a Portal whose Output the
 * tests read. The tests check push subscriptions at sign-in, the error report sent when a feed
 * refresh fails, and direct navigation to three pages. The portal is disposed only after every run
 * inside its using block has finished.
 */
using System.Linq;
using PushNotifications;
using WelriVia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace WelriVia.Tests
{
    public class ServicesTests
    {
        [Fact]
        public void SignInSubscribesOneTagPerSettingAndADeviceWithoutTokenNone()
        {
            using (var portal = new Portal())
            {
                Phone.Run(portal, phone =>
                {
                    phone.SignIn();
                    // Subscriptions is keyed by the current push token, and sign-in should leave
                    // exactly these two tags, in this order.
                    Assert.Equal(new[] { "user_1_3F2C9A6E-8D41-4B7A-9C15-2E6F0D8B7A41", "user_2_3F2C9A6E-8D41-4B7A-9C15-2E6F0D8B7A41" },
                        PushService.Subscriptions[PushService.Token]);
                });
                // This second run clears the token before launch, so sign-in must register no
                // subscription under any key.
                Phone.Run(portal, phone =>
                {
                    phone.SignIn();
                    Assert.Empty(PushService.Subscriptions);
                }, beforeLaunch: phone => PushService.Token = null);
            }
        }

        [Fact]
        public void AFeedRefreshWithAnExpiredTokenReportsTheErrorWithTheDevice()
        {
            using (var portal = new Portal())
                Phone.Run(portal, phone =>
                {
                    phone.SignIn();
                    phone.Until(() => phone.Texts().Contains("Singing at circle time"), "the feed");
                    // The stored token is replaced after the feed is shown, so only the refresh
                    // that follows meets the unauthorized error.
                    Preferences.Set("token", "expired");
                    Touch.PullToRefresh();
                    const string report = "error report: Error collecting observations for user: ERROR Unauthorized [Stand-in device, 1.0.0, Oak Tree Nursery]";
                    // The report is polled until it appears, and Output is read inside a lock on
                    // itself.
                    phone.Until(() => { lock (portal.Output) return portal.Output.Contains(report); }, report);
                });
        }

        [Fact]
        public void SettingsTermsAndLoadingPagesOpen()
        {
            // No portal is given, since pages are pushed directly and need no data.
            Phone.Run(null, phone =>
            {
                foreach (var page in new Page[] { new SettingPage(), new TermsPage(), new LoadingPage() })
                {
                    Application.Current.MainPage.Navigation.PushAsync(page);
                    // Pump processes the pending push before phone.Page is compared with the page.
                    phone.Pump();
                    Assert.Same(page, phone.Page);
                }
                // Skip(1) drops the first logged line, which comes before the pushes, so each push
                // must add one PAGE line in order.
                Assert.Equal(new[] { "PAGE SettingPage", "PAGE TermsPage", "PAGE LoadingPage" }, phone.Lines.Skip(1));
            });
        }
    }
}
