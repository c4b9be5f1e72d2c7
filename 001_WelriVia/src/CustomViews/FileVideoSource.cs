/*
 * Describes a video that comes from a file. The path is kept in a bindable property, so markup or
 * data binding can set it. The binding mode is one-way by default.
 */
namespace WelriVia.CustomViews
{
	public class FileVideoSource : VideoSource
	{
        public static readonly Xamarin.Forms.BindableProperty FileProperty =
        Xamarin.Forms.BindableProperty.Create(
            nameof(File),
            typeof(string),
            typeof(FileVideoSource),
            null,
            Xamarin.Forms.BindingMode.OneWay);
        public string File
        {
            get { return (string)GetValue(FileProperty); }
            set { SetValue(FileProperty, value); }
        }
    }
}
