/*
 * Code-behind for a login page whose XAML layout is compiled at build time.
 */
using WelriVia.CustomViews;
using WelriVia.LanguageResources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WelriVia.ViewModels;

namespace WelriVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            // Builds the controls declared in XAML; these exist only after this call.
            InitializeComponent();
        }
    }
}
