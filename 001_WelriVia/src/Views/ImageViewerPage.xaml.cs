/*
 * Shows one observation's images: navigation passes the "obid" query value into ObservationId, and
 * each appearance binds a new ImageViewerViewModel built from it.
 */
using WelriVia.ViewModels;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelriVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(ObservationId), nameof(obid))]
    public partial class ImageViewerPage : ContentPage
    {
        string obid;
        ImageViewerViewModel vm;

        public string ObservationId
        {
            get
            {
                return obid;
            }
            set
            {
                // Query values arrive URL-encoded, so they are unescaped before being stored.
                obid = Uri.UnescapeDataString(value);
            }
        }

        public ImageViewerPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Convert.ToInt32 yields 0 for a null obid and throws FormatException for non-numeric
            // text.
            vm = new ImageViewerViewModel((Convert.ToInt32(obid)));

            BindingContext = vm;
        }
    }
}
