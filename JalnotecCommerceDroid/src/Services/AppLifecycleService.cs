namespace Jalnotec.Commerce.Droid.Services
{
    using Android.App;
    using Android.OS;
    using Jalnotec.Commerce.Droid.Services.Interfaces;
    using Jalnotec.Commerce.Utils.Logger;

    /// <summary>
    /// Counts the started activities to tell when the app moves to the foreground or the
    /// background, and writes each move to the app log. Setup registers one shared instance.
    /// </summary>
    public class AppLifecycleService : Java.Lang.Object, IAppLifecycleService
    {
        private int startedActivities;

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
            this.startedActivities++;
            if (this.startedActivities == 1)
            {
                Logger.LogInfo("App moved to the foreground ({0})", activity?.GetType().Name);
            }
        }

        public void OnActivityResumed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
            // Never below zero: the service may be registered while an activity is already started.
            if (this.startedActivities > 0)
            {
                this.startedActivities--;
                if (this.startedActivities == 0)
                {
                    Logger.LogInfo("App moved to the background ({0})", activity?.GetType().Name);
                }
            }
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }
    }
}
