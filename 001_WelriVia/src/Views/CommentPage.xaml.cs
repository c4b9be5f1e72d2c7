/*
 * Takes an observation id from the navigation query key "obid" and, each time the page appears,
 * waits 600 ms, focuses the comment entry, then binds a new CommentViewModel built for that id.
 */
using WelriVia.ViewModels;
using Xamarin.Forms;

namespace WelriVia.Views
{
    [QueryProperty(nameof(ObservationId), "obid")]
    public partial class CommentPage : ContentPage
    {
        string obid;
        public string ObservationId
        {
            get
            {
                return obid;
            }
            set
            {
                // Query values arrive URL-escaped, so they are unescaped before storing.
                obid = System.Uri.UnescapeDataString(value);
            }
        }
        /// <summary>
        /// provides require navigation service
        /// </summary>
        Services.NavigationService navigationService = new Services.NavigationService();

        public CommentPage()
        {
            InitializeComponent();
        }

        CommentViewModel vm;

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await System.Threading.Tasks.Task.Delay(600);
            CommentEntry.Focus();
            // A null id converts to 0, while non-numeric text throws FormatException.
            vm = new CommentViewModel(System.Convert.ToInt32(obid));

            this.BindingContext = vm;
        }
    }
}
