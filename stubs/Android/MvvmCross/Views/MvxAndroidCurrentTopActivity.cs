// Stands in for MvvmCross's top-activity tracking (MvvmCross.Platforms.Android): which activity is on top.
using Android.App;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        /// <summary>
        /// The activity on top, or null before any activity was created.
        /// </summary>
        Activity Activity { get; }
    }

    /// <summary>
    /// Registered by the setup. MvxActivity sets itself here when it is created or resumed and
    /// clears itself when it is destroyed; a driver may set it too.
    /// </summary>
    public class MvxAndroidCurrentTopActivity : IMvxAndroidCurrentTopActivity
    {
        public Activity Activity { get; set; }
    }
}
