/*
 * Shows the installed app version in a label and blocks the hardware back button, so users cannot
 * navigate away from this page with it.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelriVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PinPage : ContentPage
    {
        public PinPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, because the CurrentVersion label exists only once
            // the XAML has loaded.
            CurrentVersion.Text = "Version: " + Xamarin.Essentials.VersionTracking.CurrentVersion; 
        }
        protected override bool OnBackButtonPressed()
        {
            return true; //disables the back button on phones
        }
    }
}
