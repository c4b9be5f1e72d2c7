/*
 * Gives the native multi-line text control behind a bordered editor view a rounded outline and
 * lets it scroll inside its own box. After the base renderer creates the control, it builds a
 * stroked rounded-rectangle drawable from the element's border color and width and sets it as the
 * background. It then turns on vertical scrollbars and a scrolling movement method, and attaches a
 * touch listener that stops parent containers from taking over drags inside the editor.
 */
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Widget;
using Android.Graphics;
using Android.Text.Method;
using WelriVia.CustomViews;
using WelriVia.Droid.CustomRenderers;
using WelriVia.Droid.Listeners;
using WelriVia.Helpers;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(BorderEditor), typeof(BorderEditorRendererAndroid))]
namespace WelriVia.Droid.CustomRenderers
{
    public class BorderEditorRendererAndroid : EditorRenderer
    {

        public BorderEditorRendererAndroid(Android.Content.Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // The cast result supplies the border color and width used for the drawable below.
                var element = e.NewElement as BorderEditor;

                // The eight values are x/y radius pairs for the four corners, so each corner is
                // rounded by 8 pixels.
                float[] outerRadii = {8f,8f,8f,8f,8f,8f,8f,8f};

                // Null inset and inner radii give one solid shape with no inner cut-out.
                ShapeDrawable drawable = new ShapeDrawable (new RoundRectShape (outerRadii, null, null));
                drawable.Paint.Color = element.BorderColor.ToAndroid();
                // Stroke style paints only the outline, so the control shows just the border over
                // the parent's background.
                drawable.Paint.SetStyle(Paint.Style.Stroke);
                drawable.Paint.StrokeWidth = (float)element.BorderWidth;

                Control.Background = drawable;

                Control.OverScrollMode = Android.Views.OverScrollMode.Always;
                Control.ScrollBarStyle = Android.Views.ScrollbarStyles.InsideInset;
                // While a finger is down, the listener asks the parent not to intercept touches,
                // so a scroll inside the editor does not scroll an outer page.
                Control.SetOnTouchListener(new DroidTouchListener());
                Control.VerticalScrollBarEnabled = true;
                Control.MovementMethod = ScrollingMovementMethod.Instance;
                Control.ScrollBarStyle = Android.Views.ScrollbarStyles.InsideInset;


                // InitializeScrollbars needs a TypedArray, so an empty one is taken from the theme
                // and recycled right after use.
                var ta = Control.Context.Theme.ObtainStyledAttributes(new int[0]);
                InitializeScrollbars(ta);
                ta.Recycle();
            }
        }
    }
}
