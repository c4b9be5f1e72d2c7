/*
 * Backs a password-reset screen. The reset command checks the bound Email, sends it to the
 * database service under the "EmailAddress" key, and reads the string reply. A "Success" reply
 * shows a confirmation and swaps the main page for a login page; any other reply shows a failure
 * alert. The back command moves up one Shell level.
 */
using System;
using System.Collections.Generic;

using WelriVia.Services;
using WelriVia.Models;
using WelriVia.Views;

using Xamarin.Forms;
using Xamarin.Essentials;

namespace WelriVia.ViewModels
{
    public class ForgottenPasswordViewModel
    {
        private DatabaseService database;
        private NavigationService alert;
        public string Email { get; set; }

        /// <summary>
        /// The expression body builds a new Command each time the property is read.
        /// </summary>
        public Command ForgotPasswordCommand => new Command(async () =>
        {
            // Null, empty or whitespace-only input stops here with an alert, so no request is
            // sent.
            if (Email == null || Email.Trim() == "")
            {
                alert.DisplayAlert(LanguageResources.AppResources.PasswordResetErrorTitle, LanguageResources.AppResources.PasswordResetErrorNoEmail, LanguageResources.AppResources.OK);
                return;
            }

            Dictionary<string, object> Data = new Dictionary<string, object>();
            Data["EmailAddress"] = Email;

            string response = await database.ForgottenPassword(Data);

            // Only the exact string "Success" counts as success. Any other reply, null included,
            // takes the failure branch.
            if(response == "Success")
            {
                alert.DisplayAlert(LanguageResources.AppResources.PasswordResetSuccessTitle, LanguageResources.AppResources.PasswordResetSuccess, LanguageResources.AppResources.OK);

                // Replacing MainPage drops the current navigation stack, so the user cannot go
                // back to this page.
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            }
            else
            {
                alert.DisplayAlert(LanguageResources.AppResources.PasswordResetErrorTitle, LanguageResources.AppResources.PasswordResetFailure, LanguageResources.AppResources.OK);
            }
        });
        public Command PageBackCommand => new Command(async () =>
        {
            await Shell.Current.GoToAsync("..");
        });
        public ForgottenPasswordViewModel()
        {
            database = new DatabaseService();
            alert = new NavigationService();
        }
    }
}
