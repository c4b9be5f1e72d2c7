/*
 * A four-step registration form on one page, whose steps are code, name, email and password. Each
 * step has its own stack, and the steps change by sliding the stacks sideways. The field
 * registrationPosition records which stack is on screen. The Next handler asks the view model to
 * validate that step and only advances when validation passes. The Back handler reverses the last
 * move. Passing the password step calls Register on the view model.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WelriVia.ViewModels;
using WelriVia.Services;


namespace WelriVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPage : ContentPage
    {
        /// <summary>
        /// Order of the steps: Next moves one step forward and Back moves one step back.
        /// </summary>
        enum RegistrationPosition
        {
            Code,
            Name,
            Email,
            Password
        }

        RegistrationViewModel vm;
        /// <summary>
        /// Tells which stack sits at x = 0. Every transition sets it right after starting the
        /// animations, so it must always match the visible stack.
        /// </summary>
        RegistrationPosition registrationPosition;

        NavigationService navigationService;
        public RegistrationPage()
        {
            InitializeComponent();

            registrationPosition = RegistrationPosition.Code;
            // The bound view model holds the entered fields, the back-button visibility and the
            // validation and registration logic.
            vm = new RegistrationViewModel();
            navigationService = new NavigationService();

            try
            {
                BindingContext = vm;
            }
            catch(Exception)
            {
                throw;
            }

            // A duration of 0 moves the three later stacks instantly to x = 1000, off screen to
            // the right, so only codeStack shows at start.
            emailStack.TranslateTo(1000, 0, 0);
            nameStack.TranslateTo(1000, 0, 0);
            passwordStack.TranslateTo(1000, 0, 0);
        }

        /// <summary>
        /// Each step passes its name as a string to ValidateDetails. On failure it shows an alert
        /// and stays on the same step. On success it slides the current stack from 0 to -1000 and
        /// the next one from 1000 to 0 over 400 ms, then advances the position.
        /// </summary>
        void NextButton_Clicked(object sender, EventArgs e)
        {
            //Code Page
            if (registrationPosition == RegistrationPosition.Code)
            {
                bool validateCode = vm.ValidateDetails("Code", out string error);
                if (!validateCode)
                {
                    navigationService.DisplayAlert(LanguageResources.AppResources.MissingFieldsPage1Title, LanguageResources.AppResources.MissingFieldsPage1Message, LanguageResources.AppResources.OK);
                    return;
                }
                // The back button is shown once the user leaves the first step, and stepping back
                // to Code hides it again.
                vm.ShowBackButton = true;
                // TranslateTo is not awaited, so both slides run together while the position
                // changes at once.
                codeStack.TranslateTo(-1000, 0, 400);
                nameStack.TranslateTo(0, 0, 400);
                registrationPosition = RegistrationPosition.Name;
            }

            //Name Page
            else if (registrationPosition == RegistrationPosition.Name)
            {
                bool validateDetails = vm.ValidateDetails("Name", out string error);
                if (!validateDetails)
                {

                    navigationService.DisplayAlert(LanguageResources.AppResources.MissingFieldsPage2Title, LanguageResources.AppResources.MissingFieldsPage2Message, LanguageResources.AppResources.OK);
                    return;
                }
                nameStack.TranslateTo(-1000, 0, 400);
                emailStack.TranslateTo(0, 0, 400);
                registrationPosition = RegistrationPosition.Email;
            }

            //Email Page
            else if (registrationPosition == RegistrationPosition.Email)
            {
                bool validateDetails = vm.ValidateDetails("Email", out string error);
                if (!validateDetails)
                {

                    // The exact error string "EmailMismatch" selects its own alert. Any other
                    // failure falls back to the generic missing-fields texts of page 2.
                    if (error == "EmailMismatch")
                    {
                        navigationService.DisplayAlert(LanguageResources.AppResources.EmailMismatchTitle, LanguageResources.AppResources.EmailMismatchMessage, LanguageResources.AppResources.OK);
                        return;
                    }
                    navigationService.DisplayAlert(LanguageResources.AppResources.MissingFieldsPage2Title, LanguageResources.AppResources.MissingFieldsPage2Message, LanguageResources.AppResources.OK);
                    return;
                }
                emailStack.TranslateTo(-1000, 0, 400);
                passwordStack.TranslateTo(0, 0, 400);
                registrationPosition = RegistrationPosition.Password;
            }

            //Password Page
            else if (registrationPosition == RegistrationPosition.Password)
            {
                bool validateDetails = vm.ValidateDetails("Password", out string error);
                if (!validateDetails)
                {
                    // Works like the email step: only "PasswordMismatch" gets a dedicated alert.
                    if (error == "PasswordMismatch")
                    {
                        navigationService.DisplayAlert(LanguageResources.AppResources.PasswordMismatchTitle, LanguageResources.AppResources.PasswordMismatchMessage, LanguageResources.AppResources.OK);
                        return;
                    }
                    navigationService.DisplayAlert(LanguageResources.AppResources.MissingFieldsPage2Title, LanguageResources.AppResources.MissingFieldsPage2Message, LanguageResources.AppResources.OK);
                    return;
                }
                // Runs only after the password step validates. The position is not changed here,
                // so it stays at Password.
                vm.Register();
            }
        }

        /// <summary>
        /// Mirrors NextButton_Clicked: the current stack slides back to x = 1000 and the previous
        /// one returns from -1000 to 0.
        /// </summary>
        void BackButton_Clicked(object sender, EventArgs e)
        {
            if (registrationPosition == RegistrationPosition.Code)
            {
                // There is no step before Code, so the tap does nothing.
                return;
            }
            else if (registrationPosition == RegistrationPosition.Name)
            {
                    vm.ShowBackButton = false;
                    nameStack.TranslateTo(1000, 0, 400);
                    codeStack.TranslateTo(0, 0, 400);
                    registrationPosition = RegistrationPosition.Code;
            }
            else if(registrationPosition == RegistrationPosition.Email)
            {
                emailStack.TranslateTo(1000, 0, 400);
                nameStack.TranslateTo(0, 0, 400);
                registrationPosition = RegistrationPosition.Name;
            }
            else if (registrationPosition == RegistrationPosition.Password)
            {
                passwordStack.TranslateTo(1000, 0, 400);
                emailStack.TranslateTo(0, 0, 400);
                registrationPosition = RegistrationPosition.Email;
            }
        }
    }
}
