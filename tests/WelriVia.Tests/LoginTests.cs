/*
 * Exercises the login page's paths that stop short of the feed: bad credentials, password reset,
 * registration and the user guide link. Each test gets its own portal. Results are read from the
 * ALERT lines the app prints and from the pages it reaches.
 */
using System.Linq;
using WelriVia.Views;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace WelriVia.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// The exact address the guide must open, both from the login page and from the shell menu.
        /// </summary>
        const string Guide = "https://portal.example/userguides/parentguide.pdf#zoom=100";

        [Fact]
        public void AMissingFieldOrAWrongPasswordShowsTheInvalidCredentialsAlert()
        {
            using (var portal = new Portal())
            {
                Phone.Run(portal, phone =>
                {
                    const string alert = "ALERT Sign In Failed | The email address or password is incorrect.";
                    phone.Type("Email address", "parent@example.com");
                    // Only the email is filled in, so the first alert comes from the missing
                    // password.
                    phone.Tap("Login");
                    phone.Saw(alert);

                    phone.Type("Password", "Wrong123");
                    phone.Tap("Login");
                    // Saw would return at once on the earlier alert, so the second failure is
                    // detected by counting two lines with that start.
                    phone.Until(() => phone.Lines.Count(l => l.StartsWith(alert)) == 2, "a second alert");
                    Assert.IsType<LoginPage>(phone.Page);
                });
            }
        }

        [Fact]
        public void ForgottenPasswordAcceptsAKnownEmailAndAlertsOnAnEmptyOne()
        {
            using (var portal = new Portal())
            {
                Phone.Run(portal, phone =>
                {
                    phone.Tap("Forgotten Password");
                    phone.PageOf<ForgottenPasswordPage>();
                    // Submitting with the box empty must alert without leaving the page.
                    phone.Tap("Submit");
                    phone.Saw("ALERT Password Reset | Please enter your email address.");

                    phone.Type("Email address", "parent@example.com");
                    phone.Tap("Submit");
                    // Only the alert's title is matched; afterwards the app must be back on the
                    // login page.
                    phone.Saw("ALERT Email Sent |");
                    phone.PageOf<LoginPage>();
                });
            }
        }

        [Fact]
        public void RegistrationIsAcceptedAndTheNewParentSignsIn()
        {
            using (var portal = new Portal())
            {
                Phone.Run(portal, phone =>
                {
                    phone.Tap("Register");
                    phone.PageOf<RegistrationPage>();
                    phone.Type("Registration code", "AMY-7K2Q");
                    // These three picks choose a day, a month and a year from pickers rather than
                    // typed text.
                    Touch.Choose("21");
                    Touch.Choose("June");
                    Touch.Choose("2021");
                    phone.Tap("Next");
                    // The first Next accepts the code and date. The second is tapped with the
                    // title and names still empty, so it must stop with an alert.
                    phone.Tap("Next");
                    phone.Saw("ALERT Missing Details | Please fill in all the fields.");

                    Touch.Choose("Mrs");
                    phone.Type("First name", "Anna");
                    phone.Type("Last name", "Smith");
                    phone.Tap("Next");
                    phone.Type("Email address", "anna@example.com");
                    // The confirmation differs from the address above by one letter, so Next must
                    // stop on the mismatch.
                    phone.Type("Confirm email address", "ana@example.com");
                    phone.Type("Phone number", "07700900123");
                    phone.Tap("Next");
                    phone.Saw("ALERT Email Mismatch | The email addresses do not match.");

                    phone.Type("Confirm email address", "anna@example.com");
                    phone.Tap("Next");
                    phone.Type("Password", "Secret123");
                    phone.Type("Confirm password", "Secret123");
                    phone.Tap("Next");
                    phone.Saw("ALERT Register | Welcome");
                    phone.PageOf<LoginPage>();
                    // each failed step stayed put: the later steps were filled in order without another alert
                    Assert.Single(phone.Lines, l => l.StartsWith("ALERT Missing Details"));

                    // Signing in with the new details proves the portal stored the registration;
                    // SignIn fails the test unless the shell appears.
                    phone.SignIn("anna@example.com", "Secret123");
                });
            }
        }

        [Fact]
        public void TheUserGuideOpensFromTheLoginPageAndTheShellMenu()
        {
            using (var portal = new Portal())
            {
                Phone.Run(portal, phone =>
                {
                    phone.Tap("User Guide");
                    // Launcher.Opened records each opened address, so counts of 1 and then 2 show
                    // one open per tap.
                    phone.Until(() => Launcher.Opened.Count == 1, "the guide from the login page");

                    phone.SignIn();
                    phone.Tap("User Guide");
                    phone.Until(() => Launcher.Opened.Count == 2, "the guide from the menu");
                    Assert.All(Launcher.Opened, uri => Assert.Equal(Guide, uri.ToString()));
                });
            }
        }
    }
}
