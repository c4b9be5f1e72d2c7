using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using WelriVia.Services;
using WelriVia.Helpers;
using WelriVia.Views;
using WelriVia.Models;
using WelriVia.LanguageResources;

namespace WelriVia.ViewModels
{
    /// <summary>
    /// Holds the four registration steps (code and child's date of birth, name, email and phone,
    /// password) and sends the finished form to the portal. The page decides which step is shown
    /// and asks ValidateDetails before moving on.
    /// </summary>
    public class RegistrationViewModel : INotifyPropertyChanged
    {
        private DatabaseService database;
        private NavigationService navigationService;
        private bool showBackButton;
        private List<Day> days;
        private Day selectedDay;
        private Month selectedMonth;
        private Year selectedYear;

        public RegistrationViewModel()
        {
            database = new DatabaseService();
            navigationService = new NavigationService();

            Months = new List<Month>();
            for (int month = 1; month <= 12; month++)
            {
                Months.Add(new Month { NumberMonth = month, DisplayMonth = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month) });
            }

            // Most recent year first, going back far enough for any school-age child.
            Years = new List<Year>();
            int thisYear = DateTime.Now.Year;
            for (int year = thisYear; year > thisYear - 18; year--)
            {
                Years.Add(new Year { DisplayYear = year, IsLeapYear = DateTime.IsLeapYear(year) });
            }

            Titles = new List<Title>
            {
                new Title { TitleDisplay = "Mr" },
                new Title { TitleDisplay = "Mrs" },
                new Title { TitleDisplay = "Miss" },
                new Title { TitleDisplay = "Ms" },
                new Title { TitleDisplay = "Dr" }
            };

            UpdateDays();
        }

        public string UniqueCode { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string ConfirmEmail { get; set; }
        public string PhoneNumber { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }

        public List<Month> Months { get; set; }
        public List<Year> Years { get; set; }
        public List<Title> Titles { get; set; }
        public Title SelectedTitle { get; set; }

        /// <summary>
        /// Hidden on the code step; the page shows it from the name step onwards.
        /// </summary>
        public bool ShowBackButton
        {
            get
            {
                return showBackButton;
            }
            set
            {
                showBackButton = value;
                OnPropertyChanged("ShowBackButton");
            }
        }

        /// <summary>
        /// The days of the selected month; rebuilt when the month or year changes.
        /// </summary>
        public List<Day> Days
        {
            get
            {
                return days;
            }
            set
            {
                days = value;
                OnPropertyChanged("Days");
            }
        }

        public Day SelectedDay
        {
            get
            {
                return selectedDay;
            }
            set
            {
                selectedDay = value;
                OnPropertyChanged("SelectedDay");
            }
        }

        public Month SelectedMonth
        {
            get
            {
                return selectedMonth;
            }
            set
            {
                selectedMonth = value;
                OnPropertyChanged("SelectedMonth");
                UpdateDays();
            }
        }

        public Year SelectedYear
        {
            get
            {
                return selectedYear;
            }
            set
            {
                selectedYear = value;
                OnPropertyChanged("SelectedYear");
                UpdateDays();
            }
        }

        public Command PageBackCommand => new Command(async () =>
        {
            await Shell.Current.GoToAsync("..");
        });

        /// <summary>
        /// Checks the fields of one step ("Code", "Name", "Email" or "Password"). error is
        /// "EmailMismatch" or "PasswordMismatch" when the two entries differ, "MissingFields" when
        /// a field is empty, and empty when the step is complete.
        /// </summary>
        public bool ValidateDetails(string step, out string error)
        {
            error = "";

            if (step == "Code")
            {
                if (IsEmpty(UniqueCode) || SelectedDay == null || SelectedMonth == null || SelectedYear == null)
                {
                    error = "MissingFields";
                    return false;
                }
            }
            else if (step == "Name")
            {
                if (SelectedTitle == null || IsEmpty(FirstName) || IsEmpty(LastName))
                {
                    error = "MissingFields";
                    return false;
                }
            }
            else if (step == "Email")
            {
                if (IsEmpty(Email) || IsEmpty(ConfirmEmail) || IsEmpty(PhoneNumber))
                {
                    error = "MissingFields";
                    return false;
                }
                if (Email.Trim() != ConfirmEmail.Trim())
                {
                    error = "EmailMismatch";
                    return false;
                }
            }
            else if (step == "Password")
            {
                if (IsEmpty(Password) || IsEmpty(ConfirmPassword))
                {
                    error = "MissingFields";
                    return false;
                }
                if (Password != ConfirmPassword)
                {
                    error = "PasswordMismatch";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends the form to the portal and tells the parent the outcome. On success the login
        /// page replaces the navigation stack, so back cannot return here.
        /// </summary>
        public async void Register()
        {
            try
            {
                RegistrationModel registration = new RegistrationModel
                {
                    UniqueCode = UniqueCode.Trim(),
                    DateOfBirth = new DateTime(SelectedYear.DisplayYear, SelectedMonth.NumberMonth, SelectedDay.NumberDay).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                    Title = SelectedTitle.TitleDisplay,
                    FirstName = FirstName.Trim(),
                    LastName = LastName.Trim(),
                    Email = Email.Trim(),
                    PhoneNumber = PhoneNumber.Trim(),
                    Password = Password
                };

                string response = await database.RegisterUser(registration);

                // RegisterUser answers "ERROR_<status>" for a refused request and "Error" when the
                // call itself failed; anything else is the success status.
                if (database.IsErrorInResponse(response) || response == "Error")
                {
                    ErrorHelper.PostError("Error registering user: " + response);
                    navigationService.DisplayAlert(AppResources.RegistrationPageTitle, response, AppResources.Close);
                    return;
                }

                navigationService.DisplayAlert(AppResources.RegistrationPageTitle, AppResources.Welcome, AppResources.OK);
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            }
            catch (Exception ex)
            {
                ErrorHelper.PostError("Error registering user: " + ex.Message.ToString());
            }
        }

        private bool IsEmpty(string value)
        {
            return value == null || value.Trim() == "";
        }

        /// <summary>
        /// February has 29 days in a leap year (or while no year is picked), and a selected day
        /// that no longer exists is cleared. The old Day object is not in the new list, so the
        /// selected day is looked up again by its number.
        /// </summary>
        private void UpdateDays()
        {
            int count = 31;
            if (SelectedMonth != null)
            {
                if (SelectedMonth.NumberMonth == 2)
                {
                    count = (SelectedYear == null || SelectedYear.IsLeapYear) ? 29 : 28;
                }
                else if (SelectedMonth.NumberMonth == 4 || SelectedMonth.NumberMonth == 6 || SelectedMonth.NumberMonth == 9 || SelectedMonth.NumberMonth == 11)
                {
                    count = 30;
                }
            }

            if (Days != null && Days.Count == count)
            {
                return;
            }

            Day previous = SelectedDay;
            List<Day> newDays = new List<Day>();
            for (int day = 1; day <= count; day++)
            {
                newDays.Add(new Day { NumberDay = day, DisplayDay = day.ToString() });
            }
            Days = newDays;
            SelectedDay = previous == null ? null : newDays.FirstOrDefault(d => d.NumberDay == previous.NumberDay);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
