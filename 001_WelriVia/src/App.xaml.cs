/*
 * Starts the app: it gets a SQLite connection from a platform service, sets the UI culture from
 * the device, creates the tables, seeds a config row and opens a login page. The shared
 * ObservationController is built lazily, then used for the config row and for the signed-in user
 * check on resume. OnSleep records the time, and OnResume reads it to decide whether to show a PIN
 * page.
 */
using WelriVia.Interfaces;
using WelriVia.Models;
using WelriVia.LiteControllers;
using Xamarin.Forms;
using System;
using SQLite;
using Xamarin.Essentials;
using WelriVia.Views;
using WelriVia.LanguageResources;
using System.Threading;
using System.Globalization;

namespace WelriVia
{
    public partial class App : Application
    {

        /// <summary>
        /// Static, so it is shared by all App instances; it is built on the first read of
        /// ObservationDatabase.
        /// </summary>
        static ObservationController observationController;
        SQLiteConnection db;
        /// <summary>
        /// Null until the first OnSleep, so OnResume does nothing before the app has slept once.
        /// </summary>
        DateTime? SleepTime = null;
        public static int ScreenHeight { set; get; }

        public static int ScreenWidth { set; get; }

        public App()
        {
            InitializeComponent();

            // The connection must exist before CreateAllTables, which uses it.
            db = DependencyService.Get<ISQLite>().GetConnection();

            VersionNumber.Version = "1.0";
            var culture = CultureInfo.InstalledUICulture;
            // The culture name goes to both the thread and the resource class, so localized
            // strings follow the device language.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture.Name);            
            AppResources.Culture = new CultureInfo(culture.Name);

            // Runs on every start, and sqlite-net's CreateTable keeps existing tables and their
            // rows.
            CreateAllTables();

            var configRow = ObservationDatabase.GetFirstTableItem<Models.ConfigModel>();
            // If there is no row, or the row has LocalID 0, a new config with LocalID 1 is saved,
            // so later reads find one.
            if (configRow == null || configRow.LocalID == 0)
            {
                var config = new Models.ConfigModel();
                config.LocalID = 1;
                ObservationDatabase.SaveTableItem(config);
            }

            MainPage = new NavigationPage(new LoginPage())
            {
                BarBackgroundColor = Color.FromHex("#3882cc")
            };
        }

        protected override void OnStart()
        {
           
        }

        protected override void OnSleep()
        {
            SleepTime = DateTime.Now;
        }

        protected override void OnResume()
        {
            if (SleepTime != null)
            {
                var timeAsleep = DateTime.Now.Subtract((DateTime)SleepTime);
                // 300 seconds is five minutes; only a longer absence asks for the PIN, and only
                // once a user is signed in.
                if (timeAsleep > TimeSpan.FromSeconds(300) && ObservationDatabase.GetFirstTableItem<UserShortDetails>() != null)
                {
                    // Replaces the whole main page, including the navigation stack.
                    Application.Current.MainPage = new PinPage();
                }
            }
        }

        public static ObservationController ObservationDatabase
        {
            get
            {
                // Built on first access and reused after that.
                if (observationController == null)
                {
                    observationController = new ObservationController();
                }
                return observationController;
            }
        }

        public void CreateAllTables()
        {
            db.CreateTable<Observation>();
            db.CreateTable<ObservationDetails>();
            db.CreateTable<ObservationComment>();
            db.CreateTable<ObservationAssessment>();
            db.CreateTable<ObservationNextStep>();
            db.CreateTable<ObservationMedia>();
            db.CreateTable<UnsavedObservationMedia>();
            db.CreateTable<ObservationLike>();
            db.CreateTable<ObservationID>();
            db.CreateTable<ConfigModel>();
            db.CreateTable<UserShortDetails>();
            db.CreateTable<Child>();
            db.CreateTable<Branch>();
            db.CreateTable<ParentChild>();
            db.CreateTable<UnfinishedObservation>();
            db.CreateTable<UnObservationChild>();
            db.CreateTable<UnObservationImage>();
            db.CreateTable<ObservationPupil>();
        }

        /// <summary>
        /// Drops only the user, child, branch, parent-child and config tables, so observation
        /// tables keep their rows.
        /// </summary>
        public void DropAllTables()
        {
            db.DropTable<UserShortDetails>();
            db.DropTable<Child>();
            db.DropTable<Branch>();
            db.DropTable<ParentChild>();
            db.DropTable<ConfigModel>();
        }
    }
}
