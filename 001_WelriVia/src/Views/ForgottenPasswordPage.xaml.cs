/*
 * Builds the forgotten-password screen from compiled XAML and binds it to a view model that the
 * page creates itself.
 */
using WelriVia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WelriVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgottenPasswordPage : ContentPage
    {
        readonly ForgottenPasswordViewModel vm;
        public ForgottenPasswordPage()
        {
            InitializeComponent();
            vm = new ForgottenPasswordViewModel();
            // XAML bindings without their own source resolve against this view model.
            BindingContext = vm;
        }
    }
}
