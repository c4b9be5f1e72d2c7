/*
 * Covers the PIN page that follows sign-in: setting the first PIN, unlocking, signing out,
 * forgotten PIN, removing the account and locking after a sleep. SignInToPinPage stops at the PIN
 * page without setting a PIN. Phone.SignIn goes on to set 1234 and reach the shell, so later
 * unlocks use 1234. Dialog confirmations are queued with Answer before the tap that raises them.
 */
using System;
using System.Reflection;
using WelriVia.Models;
using WelriVia.Views;
using Xamarin.Forms;
using Xunit;

namespace WelriVia.Tests
{
    public class PinTests
    {
        static void SignInToPinPage(Phone phone)
        {
            phone.Type("Email address", "parent@example.com");
            phone.Type("Password", "Welcome123");
            phone.Tap("Login");
            phone.PageOf<PinPage>();
        }

        /// <summary>
        /// Checks for the app's own shell type, which is stricter than the plain Shell check in
        /// Phone.SignIn.
        /// </summary>
        static void ShowsShell(Phone phone) => phone.Until(() => Application.Current.MainPage is AppShell, "the shell");

        /// <summary>
        /// An empty login means the login page is shown and no user row is left in the database.
        /// </summary>
        static void ShowsEmptyLogin(Phone phone)
        {
            phone.PageOf<LoginPage>();
            Assert.Null(App.ObservationDatabase.GetFirstTableItem<UserShortDetails>());
        }

        [Fact]
        public void FirstPinIsSetTwiceAndTheNextUnlockTakesOnlyIt()
        {
            using (var portal = new Portal())
                Phone.Run(portal, phone =>
                {
                    SignInToPinPage(phone);
                    phone.Type("New PIN", "1234");
                    // A three-digit confirmation fails the length check before the two PINs are
                    // compared.
                    phone.Type("Confirm new PIN", "123");
                    phone.Tap("Login");
                    phone.Saw("ALERT PIN Error | Please enter a 4 digit PIN in both boxes.");
                    phone.Type("Confirm new PIN", "4321");
                    phone.Tap("Login");
                    phone.Saw("ALERT PIN Error | The PINs do not match.");
                    phone.Type("Confirm new PIN", "1234");
                    phone.Tap("Login");
                    ShowsShell(phone);

                    phone.Launch();
                    phone.PageOf<PinPage>();
                    // After a relaunch only the unlock box shows; the new-PIN boxes are gone
                    // because a PIN is already stored.
                    Assert.DoesNotContain("New PIN", phone.Texts());
                    phone.Type("Enter PIN", "9999");
                    phone.Tap("Login");
                    phone.Saw("ALERT PIN Error | The PIN is incorrect.");
                    phone.Type("Enter PIN", "1234");
                    phone.Tap("Login");
                    ShowsShell(phone);
                });
        }

        [Fact]
        public void SignOutAndForgottenPinReturnToAnEmptyLogin()
        {
            using (var portal = new Portal())
                Phone.Run(portal, phone =>
                {
                    SignInToPinPage(phone);
                    // No answer is queued yet, so the sign-out confirmation is not accepted and
                    // the PIN page stays.
                    phone.Tap("Sign Out");
                    Assert.IsType<PinPage>(phone.Page);
                    phone.Answer("Yes");
                    phone.Tap("Sign Out");
                    ShowsEmptyLogin(phone);

                    // The full sign-in sets a PIN, so the relaunch shows the unlock page with its
                    // Forgotten PIN link.
                    phone.SignIn();
                    phone.Launch();
                    phone.PageOf<PinPage>();
                    phone.Answer("Yes");
                    phone.Tap("Forgotten PIN");
                    ShowsEmptyLogin(phone);
                });
        }

        [Fact]
        public void RemoveAccountIsSentToThePortalAndClearsTheUser()
        {
            using (var portal = new Portal())
                Phone.Run(portal, phone =>
                {
                    SignInToPinPage(phone);
                    phone.Answer("Yes");
                    phone.Tap("Remove Account");
                    phone.Saw("TOAST Your account has been removed");
                    ShowsEmptyLogin(phone);

                    // The output list is read under its lock because the portal's handler adds
                    // lines from another thread.
                    phone.Until(() => { lock (portal.Output) return portal.Output.Contains("POST /removeparentaccount -> 200"); }, "the removal at the portal");
                    // The same credentials now fail, which shows the portal removed the account
                    // and not only the local user.
                    phone.Type("Email address", "parent@example.com");
                    phone.Type("Password", "Welcome123");
                    phone.Tap("Login");
                    phone.Saw("ALERT Sign In Failed");
                    Assert.IsType<LoginPage>(phone.Page);
                });
        }

        [Fact]
        public void LockAndALongSleepShowThePinPage()
        {
            using (var portal = new Portal())
                Phone.Run(portal, phone =>
                {
                    // Nobody is signed in yet, so there is nothing to lock.
                    SleepAndResume(phone, TimeSpan.FromMinutes(6));
                    Assert.IsType<LoginPage>(phone.Page);

                    phone.SignIn();
                    phone.Answer("Yes");
                    phone.Tap("Lock");
                    phone.Saw("ALERT Lock | Lock the app now? -> Yes");
                    phone.PageOf<PinPage>();
                    phone.Type("Enter PIN", "1234");
                    phone.Tap("Login");
                    ShowsShell(phone);

                    // Four minutes away keeps the shell and six minutes brings back the PIN page,
                    // so the app's limit lies between the two.
                    SleepAndResume(phone, TimeSpan.FromMinutes(4));
                    Assert.IsType<AppShell>(Application.Current.MainPage);
                    SleepAndResume(phone, TimeSpan.FromMinutes(6));
                    phone.PageOf<PinPage>();
                });
        }

        /// <summary>
        /// Plays the app going to the background and back. The private sleep time is backdated
        /// between stop and start, so the resume sees the given time away without the test waiting
        /// that long.
        /// </summary>
        static void SleepAndResume(Phone phone, TimeSpan asleep)
        {
            phone.Activity.PerformPause();
            phone.Activity.PerformStop();
            typeof(App).GetField("SleepTime", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(Application.Current, (DateTime?)DateTime.Now.Subtract(asleep));
            phone.Activity.PerformStart();
            phone.Activity.PerformResume();
            phone.Pump();
        }
    }
}
