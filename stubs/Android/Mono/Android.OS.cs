// Stands in for Mono.Android: Android.OS (Bundle, Handler, Build, binder tokens, vibrator).
using System;
using System.Collections.Generic;
using Java.Lang;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public void PutString(string key, string value)
        {
            this.strings[key] = value;
        }

        public string GetString(string key)
        {
            return this.strings.TryGetValue(key, out var value) ? value : null;
        }

        public void PutAll(Bundle bundle)
        {
            foreach (var pair in bundle.strings)
            {
                this.strings[pair.Key] = pair.Value;
            }
        }

        public void Clear()
        {
            this.strings.Clear();
        }
    }

    /// <summary>Posts to the stand-in's UI thread, which is the caller's: the action runs at once.</summary>
    public class Handler : Java.Lang.Object
    {
        public bool PostDelayed(Action action, long delayMillis)
        {
            action?.Invoke();
            return true;
        }

        public bool PostDelayed(IRunnable r, long delayMillis)
        {
            r?.Run();
            return true;
        }
    }

    public enum BuildVersionCodes
    {
        M = 23,
        O = 26,
        R = 30,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at API 30 (release 11) here; Android reports the device's own version.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;

            public static string Release => "11";
        }
    }

    /// <summary>A window token.</summary>
    public interface IBinder
    {
    }

    /// <summary>Vibration is a plain stand-in.</summary>
    public class Vibrator : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing here; Android's vibrates the device for that many milliseconds.
        /// </summary>
        public void Vibrate(long milliseconds)
        {
        }
    }
}
