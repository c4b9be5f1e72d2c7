/*
 * Builds a fresh view model from the "childlist" navigation query value each time the page
 * appears, and blocks the device back button.
 */
using System;
using WelriVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WelriVia.LanguageResources;

namespace WelriVia.Views
{
    [QueryProperty(nameof(SelectedChildList), "childlist")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TagChildPage : ContentPage
    {
        string childlist;
        TagChildViewModel vm;

        public string SelectedChildList
        {
            get => childlist;
            // Stores the value unescaped, so the view model receives decoded text.
            set => childlist = System.Uri.UnescapeDataString(value);
        }

        public TagChildPage()
        {
            InitializeComponent();

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Built here rather than in the constructor because query properties are applied after
            // construction.
            vm = new TagChildViewModel(childlist);
            BindingContext = vm;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the press, so the page stays open.
            return true;
        }


    }
}
