// Stands in for Xamarin.Essentials' Android part (the served package's netstandard build has no Platform class).
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}
