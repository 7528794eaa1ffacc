// Stands in for the Firebase core binding (Xamarin.Firebase.Common): Firebase.FirebaseApp.
using Android.Content;

namespace Firebase
{
    /// <summary>
    /// The Firebase app push delivery goes through. InitializeApp keeps the app it made, so a later
    /// call (or a driver) finds that Firebase was started.
    /// </summary>
    public sealed class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp Instance { get; private set; }

        public static FirebaseApp InitializeApp(Context context)
        {
            Instance = Instance ?? new FirebaseApp();
            return Instance;
        }
    }
}
