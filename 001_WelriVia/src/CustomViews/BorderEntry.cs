/*
 * Gives the Xamarin.Forms Entry the same two bindable border properties as the editor. Every
 * instance starts at gray and 1.0, and BindableObject keeps the value that the getters and setters
 * share.
 */
using Xamarin.Forms;

namespace WelriVia.CustomViews
{
    /// <summary>
    /// Entry whose platform renderer draws a rounded border from these bindable properties.
    /// </summary>
    public class BorderEntry : Entry
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(

            propertyName: "BorderColor",
            returnType: typeof(Color),
            declaringType: typeof(BorderEntry),
            defaultValue: Color.Gray);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        /// <summary>
        /// Nothing here limits the width, so a zero or negative value is stored as it is given.
        /// What it draws like is up to whatever reads BorderWidth.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(

            propertyName: "BorderWidth",
            returnType: typeof(double),
            declaringType: typeof(BorderEntry),
            defaultValue: 1.0);

        public double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }
    }
}
