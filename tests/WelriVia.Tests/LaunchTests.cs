/*
 * Checks what a first launch leaves behind and that a signed-in user is remembered across
 * launches. The first test runs with no portal at all, so nothing in it depends on the network.
 */
using System.IO;
using System.Text;
using WelriVia.Models;
using WelriVia.Views;
using Xunit;

namespace WelriVia.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void LaunchShowsLoginAndCreatesTheDatabaseInThePersonalFolder()
        {
            Phone.Run(null, phone =>
            {
                phone.PageOf<LoginPage>();
                Assert.Contains("PAGE LoginPage Welcome", phone.Lines);
                // The database file must sit in Documents under the phone's own home folder, which
                // Run set as HOME.
                Assert.True(File.Exists(Path.Combine(phone.Home, "Documents", "TormeRixDevDataTest3.db3")));
                Assert.Equal(1, App.ObservationDatabase.GetFirstTableItem<ConfigModel>().LocalID);
            });
        }

        [Fact]
        public void SignInReachesThePinPageAndAStoredUserSignsInByItself()
        {
            using (var portal = new Portal())
            {
                Phone.Run(portal, phone =>
                {
                    phone.Type("Email address", "parent@example.com");
                    phone.Type("Password", "Welcome123");
                    phone.Tap("Login");
                    phone.PageOf<PinPage>();
                    Assert.Equal("Jane", App.ObservationDatabase.GetFirstTableItem<UserShortDetails>().UserFirstName);
                    // The password for signing in again is not kept in the database.
                    var database = File.ReadAllBytes(Path.Combine(phone.Home, "Documents", "TormeRixDevDataTest3.db3"));
                    Assert.DoesNotContain("Welcome123", Encoding.UTF8.GetString(database));

                    // Relaunching on the same home goes straight to the PIN page because the user
                    // row stored above survives the restart.
                    phone.Launch();
                    phone.PageOf<PinPage>();
                });
            }
        }
    }
}
