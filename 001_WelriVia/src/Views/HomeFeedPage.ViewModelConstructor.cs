/*
 * Builds the home feed page from a supplied view model and observation item, keeping both in
 * fields and binding the page to the view model.
 */
using WelriVia.CustomViews;
using WelriVia.LanguageResources;
using WelriVia.Models;
using WelriVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelriVia.Views
{
    public partial class HomeFeedPage : ContentPage
    {
        private HomeFeedViewModel viewModel;
        private DisplayObservation feed;
        public HomeFeedPage(HomeFeedViewModel passedViewModel, DisplayObservation itemModel)
        {
            viewModel = passedViewModel;
            feed = itemModel;

            InitializeComponent();
            // Child elements created by InitializeComponent inherit this context, so their XAML
            // bindings resolve against the view model.
            this.BindingContext = viewModel;
        }
    }
}
