/*
 * Provides the app's flyout shell and menu actions. The constructor reads a configuration flag to
 * choose the create-observation label, loads the XAML and starts version tracking; any exception
 * raised in those steps is caught and construction continues. The shell then serves as its own
 * binding context, so the XAML reads these label and flag properties. Menu handlers either lock
 * the app behind a PIN page after confirmation, or open the user guide outside the app.
 */
using WelriVia.LanguageResources;
using WelriVia.Models;
using WelriVia.Services;
using WelriVia.ViewModels;
using WelriVia.Views;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelriVia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppShell : Xamarin.Forms.Shell
    {
        public string CreateObservationTitle { get; set; }
        public string FeedTitle { get; set; }
        public string CreateLabel { get; set; }
        public string WellbeingLabel { get; set; }

        public bool AllowHomeObservations { get; set; }
        public bool AllowWellbeing { get; set; } = true;

        NavigationService navigationService = new NavigationService();

        Dictionary<string, Type> routes = new Dictionary<string, Type>();

        public AppShell()
        {

            try
            {
                AllowHomeObservations = ConfigKey.AllowHomeObservations;
                // When home observations are not allowed, the menu still shows the item but with
                // the disabled-variant text.
                CreateLabel = AllowHomeObservations ? AppResources.MenuCreateObservation : AppResources.MenuCreateObservationDisabled;

                WellbeingLabel = AppResources.MenuWellbeingOption;

                InitializeComponent();

                VersionTracking.Track();
            }
            catch (Exception)
            {
            }

            this.BindingContext = this;

            FeedTitle = AppResources.FeedTitle;
        }

        async void Lock_MenuItem_Clicked(object sender, EventArgs e)
        {
            bool response = await navigationService.DisplayAlert(AppResources.MenuLock, AppResources.MenuLockMessage, AppResources.Yes, AppResources.No);

            if (response)
            {
                // Replaces the whole shell as the main page; answering No leaves the current page
                // in place.
                Application.Current.MainPage = new PinPage();
                return;
            }

            return;
        }

        async void Guide_MenuItem_Clicked(object sender, EventArgs e)
        {
            // The platform launcher hands the document link to an external app instead of showing
            // it inside the shell.
            await Launcher.OpenAsync(new Uri("https://portal.example/userguides/parentguide.pdf#zoom=100"));
        }        
    }
}
