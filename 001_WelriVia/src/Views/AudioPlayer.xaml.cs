/*
 * Receives a file path from the Shell "path" query parameter, unescapes it, and assigns it to
 * LeeVideo as a file source each time the page appears.
 */
using WelriVia.CustomViews;
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelriVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(Path), "path")]
    public partial class AudioPlayer : ContentPage
    {
        string path;
        public string Path
        {
            get => path; set
            {
                // Query values arrive URL-escaped, so "a%20b.mp3" is stored as "a b.mp3".
                path = Uri.UnescapeDataString(value);
            }
        }
        public AudioPlayer()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            LeeVideo.Source = new FileVideoSource() { File = path };
        }
    }
}
