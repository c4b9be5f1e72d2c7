// Plain stand-in of the Android host: the activity that hosts a Xamarin.Forms application and
// passes Android's lifecycle on to it.
using global::Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application _application;
        bool _activityStarted;
        bool _startSent;
        bool _sleeping;

        /// <summary>
        /// Only stored here; on a device these resource ids pick the layouts inflated for tabs and
        /// the toolbar.
        /// </summary>
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            _application = application;
            PlatformPresenter.Present(application, this);
            if (_activityStarted)
                SendStartOnce();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected override void OnStart()
        {
            base.OnStart();
            _activityStarted = true;
            SendStartOnce();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_application != null && _sleeping)
            {
                _sleeping = false;
                _application.SendResume();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnStop()
        {
            base.OnStop();
            _activityStarted = false;
            if (_application != null && _startSent && !_sleeping)
            {
                _sleeping = true;
                _application.SendSleep();
            }
        }

        void SendStartOnce()
        {
            if (_application == null || _startSent)
                return;
            _startSent = true;
            _application.SendStart();
        }
    }
}
