// Plain stand-in of the Android host: Android.Views, Android.Widget and Android.Text.Method.
// Views keep the values set on them; nothing is drawn. A toast is printed on the screen.
using System;
using Android.Content;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public enum OverScrollMode
    {
        Always = 0,
        IfContentScrolls = 1,
        Never = 2,
    }

    public enum ScrollbarStyles
    {
        InsideOverlay = 0,
        InsideInset = 0x01000000,
        OutsideOverlay = 0x02000000,
        OutsideInset = 0x03000000,
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4,
        PointerDown = 5,
        PointerUp = 6,
        Mask = 255,
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action)
        {
            Action = action;
        }

        public MotionEventActions Action { get; }

        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
    }

    public interface IViewParent
    {
        IViewParent Parent { get; }

        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class View : Java.Lang.Object
    {
        IOnTouchListener _touchListener;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public IViewParent Parent { get; internal set; }

        public Drawable Background { get; set; }

        public OverScrollMode OverScrollMode { get; set; } = OverScrollMode.IfContentScrolls;

        public ScrollbarStyles ScrollBarStyle { get; set; }

        public bool VerticalScrollBarEnabled { get; set; }

        public void SetOnTouchListener(IOnTouchListener l) => _touchListener = l;

        // A touch as the system would deliver it.
        public bool DispatchTouchEvent(MotionEvent e) => _touchListener != null && _touchListener.OnTouch(this, e);

        protected void InitializeScrollbars(Android.Content.Res.TypedArray a)
        {
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }
    }

    public class ViewGroup : View, IViewParent
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        IViewParent IViewParent.Parent => Parent;

        public bool DisallowInterceptTouchEvent { get; private set; }

        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
            DisallowInterceptTouchEvent = disallowIntercept;
            Parent?.RequestDisallowInterceptTouchEvent(disallowIntercept);
        }

        /// <summary>
        /// This only sets the parent: no list of children is kept, and a child that already has a
        /// parent is taken without the exception Android throws.
        /// </summary>
        public void AddView(View child) => child.Parent = this;
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    public class ScrollingMovementMethod : Java.Lang.Object, IMovementMethod
    {
        static ScrollingMovementMethod s_instance;

        public static IMovementMethod Instance => s_instance ?? (s_instance = new ScrollingMovementMethod());
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Toast : Java.Lang.Object
    {
        readonly string _text;

        Toast(string text)
        {
            _text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        /// <summary>
        /// The toast is printed at once and never hidden, and the duration given to MakeText is
        /// dropped.
        /// </summary>
        public void Show() => Xamarin.Forms.Platform.Android.Screen.Print("TOAST " + _text);
    }
}
