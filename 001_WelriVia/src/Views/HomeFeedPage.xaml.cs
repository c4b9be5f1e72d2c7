/*
 * Hosts the home feed, ignores back-button presses, and on iOS refreshes the feed when the page
 * size changes. On each appearance it checks Preferences flags for a return from media, next
 * steps, assessments or comments, and clears the first one found instead of building a new view
 * model.
 */
using WelriVia.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelriVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeFeedPage : ContentPage
    {
        private HomeFeedViewModel vm;
        private double width = 0;
        private double height = 0;

        public HomeFeedPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            //Back navigation is blocked on this page
            return true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Only one flag is cleared per appearance, in this order; a second set flag is cleared
            // on the next appearance, which again skips the rebuild.
            if (Preferences.Get("ShowingMedia", false))
            {
                Preferences.Set("ShowingMedia", false);
            }
            else if (Preferences.Get("ShowingNextSteps", false))
            {
                Preferences.Set("ShowingNextSteps", false);
            }
            else if (Preferences.Get("ShowingAssessments", false))
            {
                Preferences.Set("ShowingAssessments", false);
            }
            else if (Preferences.Get("ShowingComments", false))
            {
                Preferences.Set("ShowingComments", false);
            }
            else if (viewModel == null)
            {
                // A new view model reloads the feed; one passed to the page is kept.
                vm = new HomeFeedViewModel();
                BindingContext = vm;
            }
        }

        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Layout can repeat the same size, so only a real change refreshes.
            if (this.width != width || this.height != height)
            {
                this.width = width;
                this.height = height;

                // vm is null until OnAppearing builds one, so earlier sizes are stored without a
                // refresh.
                if (vm != null)
                {
                    if(Device.RuntimePlatform == Device.iOS)
                    {
                        await vm.SwipeDownRefresh();
                    }
                }
            }
        }
    }
}
