/*
 * Touch listener that stops parent views from intercepting touches while a gesture is on the
 * attached view, then lets them intercept again once the finger lifts.
 */
using System;
using Android.Views;
using WelriVia.Droid.Listeners;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.Dependency(typeof(DroidTouchListener))]
namespace WelriVia.Droid.Listeners
{
    public class DroidTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        public bool OnTouch(Android.Views.View v, MotionEvent e)
        {
            v.Parent?.RequestDisallowInterceptTouchEvent(true);
            if (e.ActionMasked == MotionEventActions.Up)
            {
                v.Parent?.RequestDisallowInterceptTouchEvent(false);
            }
            // Returning false leaves the event to the view's own handling, so scrolling and cursor
            // placement still work.
            return false;
        }
    }
}
