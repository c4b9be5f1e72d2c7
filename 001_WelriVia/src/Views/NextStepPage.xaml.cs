/*
 * Binds a NextStepViewModel for the observation id passed as Shell query "obid", rebuilding it
 * whenever the page appears.
 */
using WelriVia.Services;
using WelriVia.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelriVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(ObservationId), "obid")]
    public partial class NextStepPage : ContentPage
    {
        string obid;
        /// <summary>
        /// Shell passes query values URI-escaped, so they are decoded before being stored.
        /// </summary>
        public string ObservationId { get => obid; set => obid = Uri.UnescapeDataString(value); }
        NavigationService navigationService = new NavigationService();
        public NextStepPage()
        {
            InitializeComponent();
        }
        NextStepViewModel vm;
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Convert.ToInt32 gives 0 if no id arrived and throws FormatException on non-numeric
            // text.
            vm = new NextStepViewModel(Convert.ToInt32(obid));
            this.BindingContext = vm;
        }
    }
}
