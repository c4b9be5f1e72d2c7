/*
 * Replaces the background of the native single-line entry control behind a bordered entry view
 * with a rounded outline drawn in the view's border color and width. The work runs on each element
 * change, once the base renderer has created the control.
 */
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Text.Method;
using WelriVia.CustomViews;
using WelriVia.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


[assembly: ExportRenderer(typeof(BorderEntry), typeof(BorderEntryRendererAndroid))]

namespace WelriVia.Droid.CustomRenderers
{
    public class BorderEntryRendererAndroid : EntryRenderer
    {
        public BorderEntryRendererAndroid(Android.Content.Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                var element = e.NewElement as BorderEntry;

                // Eight x/y radius pairs of 8 pixels round all four corners, the same shape the
                // editor renderer uses.
                float[] outerRadii = {8f,8f,8f,8f,8f,8f,8f,8f};

                var drawable = new ShapeDrawable (new RoundRectShape (outerRadii, null, null));
                // Stroke style draws only the outline, using the element's width in pixels, e.g. a
                // BorderWidth of 2 gives a 2-pixel line.
                drawable.Paint.SetStyle(Android.Graphics.Paint.Style.Stroke);
                drawable.Paint.StrokeWidth = (float)element.BorderWidth;
                drawable.Paint.Color = element.BorderColor.ToAndroid();
                Control.Background = drawable;
            }
        }
    }

}
