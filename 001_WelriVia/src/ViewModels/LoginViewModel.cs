/*
 * Signs a user in through a chain of DatabaseService calls: access token, then user details, then
 * parent pupil info. Each call returns "SUCCESS" or an error message, and the chain stops at the
 * first failure with an alert. After that it gives the stored config a LastUpdatedDate if it lacks
 * one and fetches config keys for each stored branch. It then subscribes for notifications and
 * opens the PIN page modally. LoggingIn is true while the chain runs and is set back to false on
 * each early return and before the PIN page opens. The constructor starts the same chain with
 * stored credentials when a user row already exists.
 */
using System;
using Xamarin.Forms;
using System.ComponentModel;
using WelriVia.Services;
using WelriVia.Helpers;
using WelriVia.Views;
using WelriVia.Models;
using Xamarin.Essentials;
using WelriVia.LanguageResources;

namespace WelriVia.ViewModels
{
    public class LoginViewModel : INotifyPropertyChanged
    {
        private DatabaseService database;
        private NavigationService navigationService;
        private ObservationHelper obHelper;
        private bool loggingIn;
        private string email;
        private string password;
        public bool LoggingIn
        {
            get
            {
                return loggingIn;
            }
            set
            {
                loggingIn = value;
                OnPropertyChanged("LoggingIn");
            }
        }

        /// <summary>
        /// When a user row is already stored locally, sign-in starts at once with the saved email
        /// and the password from the device's secure storage.
        /// </summary>
        public LoginViewModel()
        {
            navigationService = new NavigationService();
            database = new DatabaseService();
            obHelper = new ObservationHelper();
            // This placeholder is replaced by the out value of CheckUserExists.
            UserShortDetails details = new UserShortDetails();

            // If a user is already logged in, automatically log them in (the PIN and biometric auth systems will then kick in)
            if(CheckUserExists(out details))
            {
                LoginWithStoredPassword(details.Email);
            }
        }

        private async void LoginWithStoredPassword(string email)
        {
            // If the secure store has no "password" entry, null reaches Login, which then shows
            // the invalid-credentials alert instead of calling the server.
            Login(email, await SecureStorage.GetAsync("password"));
        }

        /// <summary>
        /// The Email and Password setters raise no change notification, because the values only
        /// flow from the view into this model.
        /// </summary>
        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                email = value;
            }
        }


        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                password = value;
            }
        }

        public Command LoginCommand
        {
            get
            {
                return new Command(() =>
                {
                    // The current field values are used; fields the user never touched are null
                    // and lead to the invalid-credentials alert.
                    Login(Email, Password);
                });
            }
        }


        public Command RegisterCommand
        {
            get
            {
                return new Command(async () => await App.Current.MainPage.Navigation.PushAsync(new RegistrationPage()));
            }
        }

        public Command ForgottenPasswordCommand
        {
            get
            {
                return new Command(async () => await App.Current.MainPage.Navigation.PushAsync(new ForgottenPasswordPage()));
            }
        }

        public Command UserGuideCommand
        {
            get
            {
                return new Command(async () => await Launcher.OpenAsync(new Uri("https://portal.example/userguides/parentguide.pdf#zoom=100")));
            }
        }

        private bool IsError(string response)
        {
            // Any reply other than exactly "SUCCESS" counts as an error and is shown to the user.
            if(response != "SUCCESS")
            {
                DisplayError(response);
                return true;
            }
            return false;
        }

        private void DisplayError(string message)
        {
            // A "Bad Request" reply is replaced by the localised invalid-credentials text, and any
            // other message is shown unchanged. The alert is started without being awaited.
            if(message == "Bad Request")
            {
                message = AppResources.InvalidCredentials;
            }
            navigationService.DisplayAlert(AppResources.InvalidCredentialsTitle, message, AppResources.Close);
        }


        private async void Login(string email, string password)
        {
            if(email == null || password == null)
            {
                navigationService.DisplayAlert(AppResources.InvalidCredentialsTitle, AppResources.InvalidCredentials, AppResources.Close);
                LoggingIn = false;
            }
            else
            {
                LoggingIn = true;
                string status;
                // Each stage runs only after the previous one returned "SUCCESS", so the user
                // details and pupil info requests come after the token request.
                status = await database.GetAccessToken(email, password);
                if (IsError(status))
                {
                    LoggingIn = false;
                    return;
                }

                string userDetails;

                userDetails = await database.GetUserDetails(email, password);
                if(IsError(userDetails))
                {
                    LoggingIn = false;
                    return;
                }

                // Download info about parents' pupils
                string parentPupilDetails = await database.GetParentPupilInfo();
                if(IsError(parentPupilDetails))
                {
                    LoggingIn = false;
                    return;
                }

                ConfigModel config = App.ObservationDatabase.GetFirstTableItem<ConfigModel>();
                var branches = App.ObservationDatabase.GetAllTableItems<Branch>();
                var user = App.ObservationDatabase.GetFirstTableItem<UserShortDetails>();
                if(config == null)
                {
                    config = new ConfigModel();
                }
                // Year 1 is what an unset DateTime holds. Such a config gets the fixed early date
                // below and is saved at once.
                if(config.LastUpdatedDate.Year == 1)
                {
                    // If app has been updated then this date will be missing
                    config.LastUpdatedDate = new DateTime(1900, 1, 1);
                    // Update db
                    UpdateConfigWithLatestDate(config);
                }
                foreach(Branch branch in branches)
                {
                    // The branches are handled one at a time, with each key request awaited before
                    // the next starts.
                    await database.GetConfigKeys(branch.BranchKey);
                }

                await NotificationService.Instance.SubscribeForNotification();

                LoggingIn = false;
                // The PIN page is pushed modally only after every earlier step has finished.
                await App.Current.MainPage.Navigation.PushModalAsync(new PinPage());

            }

        }

        private bool CheckUserExists(out UserShortDetails details)
        {
            // This is true when the UserShortDetails table has any row, and the first row is
            // handed back for its email.
            details = App.ObservationDatabase.GetFirstTableItem<UserShortDetails>();
            if (details != null)
                return true;
            return false;
        }

        /// <summary>
        /// This saves the config with the date it holds. A failed save is reported through
        /// ErrorHelper and not thrown, so sign-in carries on.
        /// </summary>
        private void UpdateConfigWithLatestDate(ConfigModel config)
        {
            try
            {
                App.ObservationDatabase.UpdateTableItem(config);
            }
            catch(Exception ex)
            {
                ErrorHelper.PostError("Error updating config latest date: " + ex.Message.ToString());
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
