// Stands in for Mono.Android: Android.Views.InputMethods (the soft keyboard; there is none on the stand-in).
using Android.OS;

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Unspecified = 0,
        None = 1,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
    }

    public enum HideSoftInputFlags
    {
        None = 0,
    }

    public enum ShowFlags
    {
        Forced = 2,
    }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// This reports a fixed false, and both methods below also return false. Android reports
        /// the real state of the soft keyboard.
        /// </summary>
        public bool IsAcceptingText => false;

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            return false;
        }

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            return false;
        }
    }
}
