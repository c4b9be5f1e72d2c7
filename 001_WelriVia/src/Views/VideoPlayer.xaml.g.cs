#pragma warning disable CS0108, CS0114, CS1591, CS8019, CA1416
namespace WelriVia.Views {
    using System.Reflection;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.QueryPropertyAttribute("Path", "path")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\VideoPlayer.xaml")]
    public class VideoPlayer : global::Xamarin.Forms.ContentPage {
        
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::WelriVia.CustomViews.VideoPlayer LeeVideo;
        
        private string path;

        public string Path
        {
            get => path; 
            set{
                path = System.Uri.UnescapeDataString(value);
            }
        }

        public VideoPlayer()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LeeVideo.Source=new CustomViews.FileVideoSource { File=path};
        }

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent() {
            #pragma warning disable 612, 618
            if (global::Xamarin.Forms.Internals.ResourceLoader.IsEnabled) if (global::Xamarin.Forms.Internals.ResourceLoader.CanProvideContentFor(new global::Xamarin.Forms.Internals.ResourceLoader.ResourceLoadingQuery { AssemblyName = typeof(global::WelriVia.Views.VideoPlayer).GetTypeInfo().Assembly.GetName(), ResourcePath = "Views/VideoPlayer.xaml", Instance = this })) {this.__InitComponentRuntime(); return;}
            if (Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider != null && Xamarin.Forms.Xaml.Internals.XamlLoader.XamlFileProvider(GetType()) != null) {__InitComponentRuntime(); return;}
            global::WelriVia.CustomViews.VideoPlayer videoView = new global::WelriVia.CustomViews.VideoPlayer();
            Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(videoView, new global::System.Uri("Views\\VideoPlayer.xaml;assembly=WelriVia", global::System.UriKind.RelativeOrAbsolute), 11, 10);
            global::WelriVia.Views.VideoPlayer page = this;
            Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(page, new global::System.Uri("Views\\VideoPlayer.xaml;assembly=WelriVia", global::System.UriKind.RelativeOrAbsolute), 2, 2);
            global::Xamarin.Forms.Internals.INameScope namescope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(page); if (namescope == null) { namescope = new global::Xamarin.Forms.Internals.NameScope(); } global::Xamarin.Forms.Internals.NameScope.SetNameScope(page, namescope);
            namescope.RegisterName("LeeVideo", videoView);
            if (videoView.StyleId == null)
            videoView.StyleId="LeeVideo";
            this.LeeVideo = videoView;
            this.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, global::Xamarin.Forms.Color.Black);
            videoView.SetValue(global::WelriVia.CustomViews.VideoPlayer.AutoPlayProperty, true);
            videoView.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
            videoView.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.CenterAndExpand);
            this.SetValue(global::Xamarin.Forms.ContentPage.ContentProperty, videoView);
            #pragma warning restore 612, 618
        }
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::WelriVia.Views.VideoPlayer));
            LeeVideo = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::WelriVia.CustomViews.VideoPlayer>(this, "LeeVideo");
        }
    }
}
#pragma warning restore CS0108, CS0114, CS1591, CS8019, CA1416
