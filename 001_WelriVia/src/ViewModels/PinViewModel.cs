/*
 * View model for the PIN screen, which either asks the user to pick a new 4-character PIN or
 * checks the one already stored in the local observation database. The constructor loads the first
 * UserShortDetails row and, when there is no row or no PIN, switches into new-PIN mode and swaps
 * in the new-PIN placeholder texts. EnterCommand reads the bound Pin and NewPin values and, on
 * success, saves or checks the PIN before going to the main page. Sign-out, forgotten-PIN and
 * account-removal commands each ask for confirmation, clear all local tables through RefreshTables
 * and put a fresh login page in place; account removal first asks the server through
 * DatabaseService.
 */
using WelriVia.Models;
using WelriVia.Services;
using WelriVia.Views;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using WelriVia.Helpers;
using WelriVia.Interfaces;

namespace WelriVia.ViewModels
{
    public class PinViewModel
    {
        ObservationHelper obHelper = new ObservationHelper();
        private NavigationService navigationService;
        /// <summary>
        /// Row loaded once in the constructor; EnterCommand reads and writes its PinCode, and
        /// RemoveAccountCommand sends its UserGUID.
        /// </summary>
        private UserShortDetails details;
        /// <summary>
        /// Set in the constructor together with noNewPin, which always holds the opposite value;
        /// EnterCommand branches on this flag.
        /// </summary>
        private bool needNewPin;
        private DatabaseService database;

        /// <summary>
        /// These properties are plain field accessors with no change notification, so a binding
        /// sees the values as they stand once the constructor has run.
        /// </summary>
        public bool NeedNewPin { get => needNewPin; set => needNewPin = value; }
        public bool NoNewPin { get => noNewPin; set => noNewPin = value; }
        public string NewPinInstructionsPlaceHolder { get => newPinInstructionsPlaceHolder; set => newPinInstructionsPlaceHolder = value; }
        public string ConfirmPlaceHolder { get => confirmPlaceHolder; set => confirmPlaceHolder = value; }
        /// <summary>
        /// These defaults describe the existing-PIN mode, and the constructor overwrites them when
        /// no PIN is stored.
        /// </summary>
        private bool noNewPin = true;
        private string newPinInstructionsPlaceHolder = "";
        private string confirmPlaceHolder = WelriVia.LanguageResources.AppResources.EnterPinCode;

        public PinViewModel()
        {
            navigationService = new NavigationService();
            details = App.ObservationDatabase.GetFirstTableItem<UserShortDetails>();
            // A missing row and a row whose PinCode is null both count as having no PIN.
            if (details == null || details.PinCode == null)
            {
                needNewPin = true;
                noNewPin = false;
                confirmPlaceHolder = WelriVia.LanguageResources.AppResources.ConfirmNewPin;
                newPinInstructionsPlaceHolder = WelriVia.LanguageResources.AppResources.NewPINInstructions;
            }
        }

        /// <summary>
        /// Each read of the property builds a new Command around the same fields.
        /// </summary>
        public Command EnterCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (needNewPin)
                    {
                        // Both entries must be non-blank and exactly 4 characters after trimming,
                        // with no dot: "123" fails the length test and "12.4" fails the dot test.
                        if (newPin == null || newPin.Trim() == "" ||
                            pin == null || pin.Trim() == "" ||
                            newPin.Trim().Length != 4 ||
                            pin.Trim().Length != 4 ||
                            newPin.Contains(".") ||
                            pin.Contains("."))
                        {
                            navigationService.DisplayAlert(WelriVia.LanguageResources.AppResources.PinCodeErrorTitle, WelriVia.LanguageResources.AppResources.PinCodeErrorMessage, WelriVia.LanguageResources.AppResources.OK);
                            return;
                        }

                        // The two values are compared as entered, without trimming, so they must
                        // match character for character.
                        if (newPin != pin)
                        {
                            navigationService.DisplayAlert(WelriVia.LanguageResources.AppResources.PinCodeErrorTitle, WelriVia.LanguageResources.AppResources.PinCodeMatchErrorMessage, WelriVia.LanguageResources.AppResources.Close);
                            return;
                        }

                        // The confirmed PIN is written into the loaded row and saved before
                        // navigation, so the next visit to this screen runs in check mode.
                        details.PinCode = pin;
                        App.ObservationDatabase.UpdateTableItem(details);

                        await navigationService.GoToMainPage();
                        return;
                    }

                    // Returning user: the entry has to equal the stored PinCode exactly, or an
                    // error is shown and the screen stays.
                    if(pin != details.PinCode)
                    {
                        navigationService.DisplayAlert(WelriVia.LanguageResources.AppResources.PinCodeErrorTitle, WelriVia.LanguageResources.AppResources.PinCodeNotFound, WelriVia.LanguageResources.AppResources.Close);
                        return;
                    }

                    await navigationService.GoToMainPage();
                    return;
                });
            }
        }

        public Command SignOutCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The two-button alert returns true only when Yes is chosen; otherwise nothing
                    // changes.
                    if (await navigationService.DisplayAlert(WelriVia.LanguageResources.AppResources.SignOutTitle, WelriVia.LanguageResources.AppResources.SignOutMessage, WelriVia.LanguageResources.AppResources.Yes, WelriVia.LanguageResources.AppResources.No))
                    {
                        // Local data is cleared before the root page is replaced, so the login
                        // page starts from empty tables.
                        RefreshTables();
                        Application.Current.MainPage = new NavigationPage(new LoginPage());
                    }
                });
            }
        }

        /// <summary>
        /// Same flow as signing out: clearing the tables leaves no stored PIN row, so after logging
        /// in again the user is asked for a new PIN.
        /// </summary>
        public Command ForgottenPinCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (await navigationService.DisplayAlert(WelriVia.LanguageResources.AppResources.ForgottenPinTitle, WelriVia.LanguageResources.AppResources.ForgottenPinMessage, WelriVia.LanguageResources.AppResources.Yes, WelriVia.LanguageResources.AppResources.No))
                    {
                        RefreshTables();
                        Application.Current.MainPage = new NavigationPage(new LoginPage());
                    }
                });
            }
        }

        public Command RemoveAccountCommand
        {
            get
            {
                return new Command(async () =>
                {
                    if (await navigationService.DisplayAlert(WelriVia.LanguageResources.AppResources.RemoveAccountTitle, WelriVia.LanguageResources.AppResources.RemoveAccountMessage, WelriVia.LanguageResources.AppResources.Yes, WelriVia.LanguageResources.AppResources.No))
                    {
                         var data = new Dictionary<string, object>();
                         // The server request carries only the user's GUID from the loaded row.
                         data["UserGUID"] = details.UserGUID;
                        
                         database = new DatabaseService();
                         var resp = await database.RemoveAccount(data);
                         
                         // Any reply other than the exact string "Success" counts as failure; the
                         // error is logged, a toast is shown, and local data and the current page
                         // are kept.
                         if (resp != "Success") 
                         {
                             ErrorHelper.PostError($"Error removing account: {resp.ToString()}");
                             DependencyService.Get<IToastMessages>().ToastAlert(WelriVia.LanguageResources.AppResources.ErrorAccountRemoved);
                        }
                         else
                         {
                        
                             // On success the toast comes first, then the local wipe and the
                             // return to login, the same as signing out.
                             DependencyService.Get<IToastMessages>().ToastAlert(WelriVia.LanguageResources.AppResources.AccountRemoved);
                             RefreshTables();
                             Application.Current.MainPage = new NavigationPage(new LoginPage());
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Empties the local cache by dropping all fourteen model tables and then recreating them
        /// in the same order, leaving every table present but empty.
        /// </summary>
        private void RefreshTables()
        {
            App.ObservationDatabase.DropTable<UserShortDetails>();
            App.ObservationDatabase.DropTable<UserDetails>();
            App.ObservationDatabase.DropTable<Child>();
            App.ObservationDatabase.DropTable<Branch>();
            App.ObservationDatabase.DropTable<ParentChild>();
            App.ObservationDatabase.DropTable<ConfigModel>();
            App.ObservationDatabase.DropTable<Observation>();
            App.ObservationDatabase.DropTable<ObservationDetails>();
            App.ObservationDatabase.DropTable<ObservationMedia>();
            App.ObservationDatabase.DropTable<ObservationComment>();
            App.ObservationDatabase.DropTable<ObservationNextStep>();
            App.ObservationDatabase.DropTable<ObservationAssessment>();
            App.ObservationDatabase.DropTable<ObservationLike>();
            App.ObservationDatabase.DropTable<ObservationPupil>();
            
            App.ObservationDatabase.CreateTable<UserShortDetails>();
            App.ObservationDatabase.CreateTable<UserDetails>();
            App.ObservationDatabase.CreateTable<Child>();
            App.ObservationDatabase.CreateTable<Branch>();
            App.ObservationDatabase.CreateTable<ParentChild>();
            App.ObservationDatabase.CreateTable<ConfigModel>();
            App.ObservationDatabase.CreateTable<Observation>();
            App.ObservationDatabase.CreateTable<ObservationDetails>();
            App.ObservationDatabase.CreateTable<ObservationMedia>();
            App.ObservationDatabase.CreateTable<ObservationComment>();
            App.ObservationDatabase.CreateTable<ObservationNextStep>();
            App.ObservationDatabase.CreateTable<ObservationAssessment>();
            App.ObservationDatabase.CreateTable<ObservationLike>();
            App.ObservationDatabase.CreateTable<ObservationPupil>();
            // Also deletes the "password" entry from the platform secure store, so no saved
            // credential outlives the wiped tables.
            Xamarin.Essentials.SecureStorage.Remove("password");
        }
        /// <summary>
        /// Pin is the value compared with the stored PIN; in new-PIN mode it must equal NewPin and
        /// is the value saved.
        /// </summary>
        public string Pin { get => pin; set => pin = value; }
        public string NewPin { get => newPin; set => newPin = value; }
        private string pin, newPin;
    }
}
