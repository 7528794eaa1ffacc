namespace Jalnotec.Commerce.Droid.Services.Interfaces
{
    using Android.App;

    /// <summary>
    /// Follows the app's activities; the start screens register it with the application.
    /// </summary>
    public interface IAppLifecycleService : Application.IActivityLifecycleCallbacks
    {
    }
}
