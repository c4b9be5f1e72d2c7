using WelriVia.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace WelriVia.Services
{
    /// <summary>
    /// Navigation service.
    /// </summary>
    public class NavigationService
    {
        /// <summary>
        /// Displays the alert to the user.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="cancel">Cancel.</param>
        public async void DisplayAlert(string title, string message, string cancel)
        {
            // Async void, so the caller cannot await the alert and any exception from the page is
            // not returned to the caller.
            await Application.Current.MainPage.DisplayAlert(title, message, cancel);
        }

        /// <summary>
        /// Displays the alert to the user.
        /// </summary>
        /// <returns>The alert.</returns>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="yes">Yes.</param>
        /// <param name="no">No.</param>
        public async Task<bool> DisplayAlert(string title, string message, string yes, string no)
        {
            // Returns true when the user picks the yes button and false for the no button.
            return await Application.Current.MainPage.DisplayAlert(title, message, yes, no);
        }

        /// <summary>
        /// Displays the action sheet.
        /// </summary>
        /// <returns>The action sheet.</returns>
        /// <param name="title">Title.</param>
        /// <param name="cancel">Cancel.</param>
        /// <param name="options">Options.</param>
        public async Task<string> DisplayActionSheet(string title, string cancel, params string[] options)
        {
            // Passing null for the destruction button means the sheet shows only the cancel entry
            // and the given options.
            return await Application.Current.MainPage.DisplayActionSheet(title, cancel, null, options);
        }

        /// <summary>
        /// Goes to the main page.
        /// </summary>
        /// <returns>The to main page.</returns>
        public async Task GoToMainPage()
        {
            // Replacing MainPage drops the current navigation stack, so back navigation cannot
            // return to earlier pages. The method has no await and completes synchronously.
            Xamarin.Forms.Application.Current.MainPage = new AppShell();
        }
    }
}
