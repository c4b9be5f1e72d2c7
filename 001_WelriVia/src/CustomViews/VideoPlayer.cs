/*
 * Declares a Xamarin.Forms view whose video settings are bindable properties: Source, plus
 * AutoPlay and AreTransportControlsEnabled, which both default to true. Each CLR property only
 * reads or writes its BindableProperty through GetValue and SetValue, so bindings, styles and
 * direct assignment all share one stored value.
 */
using Xamarin.Forms;

namespace WelriVia.CustomViews
{
    public class VideoPlayer : View
    {
        public static readonly BindableProperty AreTransportControlsEnabledProperty = BindableProperty.Create(

            propertyName: "AreTransportControlsEnabled",
            returnType: typeof(bool),
            declaringType: typeof(VideoPlayer),
            defaultValue: true);

        public bool AreTransportControlsEnabled
        {
            get { return (bool)GetValue(AreTransportControlsEnabledProperty); }
            set { SetValue(AreTransportControlsEnabledProperty, value); }
        }

        public static readonly BindableProperty SourceProperty = BindableProperty.Create(

            propertyName: "Source",
            returnType: typeof(VideoSource),
            declaringType: typeof(VideoPlayer),
            defaultValue: default(VideoSource));

        /// <summary>
        /// The converter lets XAML give Source as a plain string, which VideoSourceConverter turns
        /// into a VideoSource.
        /// </summary>
        [TypeConverter(typeof(VideoSourceConverter))]
        public VideoSource Source
        {
            get { return (VideoSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create(

            propertyName: "AutoPlay",
            returnType: typeof(bool),
            declaringType: typeof(VideoPlayer),
            defaultValue: true);

        public bool AutoPlay
        {
            get { return (bool)GetValue(AutoPlayProperty); }
            set { SetValue(AutoPlayProperty, value); }
        }
    }
}
