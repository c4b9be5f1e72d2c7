/*
 * Shows an assessment for the observation whose id arrives as the "obid" query value, building a
 * new view model from that id each time the page appears.
 */
using WelriVia.Services;
using WelriVia.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelriVia.Views
{
    [QueryProperty(nameof(ObservationId), "obid")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AssessmentPage : ContentPage
    {
        string obid;
        AssessmentViewModel vm;
        public string ObservationId
        {
            get
            {
                return obid;
            }
            set
            {
                // Query values arrive URI-escaped, so they are decoded before being stored.
                obid = Uri.UnescapeDataString(value);
            }
        }
        NavigationService navigationService = new NavigationService();
        public AssessmentPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A null id converts to 0, and a non-numeric one throws FormatException.
            vm = new AssessmentViewModel(Convert.ToInt32(obid));
            BindingContext = vm;
        }
    }
}
