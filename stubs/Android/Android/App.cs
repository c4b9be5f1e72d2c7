// Plain stand-in of the Android host: Android.App (Activity with its lifecycle, Application,
// ActivityAttribute) and Android.Runtime.GeneratedEnumAttribute.
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        public Activity()
        {
            Application.SetContext(this);
        }

        /// <summary>
        /// Empty in this stub, so an override that skips base.OnCreate goes unnoticed. Android
        /// instead throws SuperNotCalledException when an override of OnCreate, OnStart, OnResume,
        /// OnPause or OnStop skips the base call.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
        }

        // The system's side of the lifecycle: a launcher calls these in Android's order.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformStart() => OnStart();

        public void PerformResume() => OnResume();

        public void PerformPause() => OnPause();

        public void PerformStop() => OnStop();
    }

    public class Application : ContextWrapper
    {
        static Context s_context;

        // The application's context. Here it is the first activity created, or a plain context.
        public static Context Context
        {
            get
            {
                if (s_context == null)
                    s_context = new ContextWrapper();
                return s_context;
            }
        }

        internal static void SetContext(Context context)
        {
            if (s_context == null)
                s_context = context;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
        public bool Exported { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
