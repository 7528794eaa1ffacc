// Stands in for Mono.Android: Android.Content (Context, ContextWrapper, Intent, shared preferences, dialog interfaces).
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;
using Newtonsoft.Json;

namespace Android.Content
{
    /// <summary>
    /// The app's context. Services come from <see cref="GetSystemService"/>; preferences are files under
    /// <see cref="Android.App.Application.DataDirectory"/>; starting an intent that leaves the app prints where it goes.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string BiometricService = "biometric";
        public const string CameraService = "camera";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string VibratorService = "vibrator";

        private static readonly Resources SharedResources = new Resources();
        private static readonly PackageManager SharedPackageManager = new PackageManager();
        private static readonly ApplicationInfo SharedApplicationInfo = new ApplicationInfo();

        protected Context()
        {
        }

        protected Context(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual Resources Resources => SharedResources;

        public virtual PackageManager PackageManager => SharedPackageManager;

        /// <summary>
        /// Fixed in this stub; Android reports the running package's own name.
        /// </summary>
        public virtual string PackageName => "jalnotec.commerce.droid";

        public virtual ApplicationInfo ApplicationInfo => SharedApplicationInfo;

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case BiometricService:
                    return new Android.Hardware.Biometrics.BiometricManager();
                case CameraService:
                    return new Android.Hardware.Camera2.CameraManager();
                case ConnectivityService:
                    return new Android.Net.ConnectivityManager();
                case InputMethodService:
                    return new Android.Views.InputMethods.InputMethodManager();
                case LayoutInflaterService:
                    return Android.Views.LayoutInflater.Create(this);
                case NotificationService:
                    return new Android.App.NotificationManager();
                case VibratorService:
                    return new Android.OS.Vibrator();
                default:
                    return null;
            }
        }

        public string GetString(int resId)
        {
            return this.Resources.GetString(resId);
        }

        /// <summary>
        /// Gives a new object over the same file on every call and ignores the mode; Android keeps
        /// one cached instance for each name.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return new SharedPreferencesFile(name);
        }

        /// <summary>
        /// A setting of the stand-in device: whether the user grants the permissions the app asks for
        /// (default true); when false every permission stays denied, also after a request.
        /// </summary>
        public static bool PermissionsGranted { get; set; } = true;

        /// <summary>
        /// Ignores which permission is asked about and answers for all alike from the setting
        /// above; Android answers for each permission on its own.
        /// </summary>
        public virtual Permission CheckSelfPermission(string permission)
        {
            return PermissionsGranted ? Permission.Granted : Permission.Denied;
        }

        /// <summary>
        /// Launches nothing: an intent with an action is recorded and printed, and one without
        /// (such as an explicit activity intent) is dropped; ActivityNotFoundException is never
        /// thrown, as Android does when nothing can handle the intent.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            intent?.Announce();
        }
    }

    public class ContextWrapper : Context
    {
        private readonly Context baseContext;

        public ContextWrapper()
        {
        }

        public ContextWrapper(Context baseContext)
        {
            this.baseContext = baseContext;
        }

        protected ContextWrapper(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// With no base given this returns the wrapper itself, where Android's ContextWrapper
        /// returns null.
        /// </summary>
        public Context BaseContext => this.baseContext ?? this;
    }

    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        ClearTask = 0x00008000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionView = "android.intent.action.VIEW";

        public Intent()
        {
        }

        public Intent(string action)
        {
            this.Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            this.ComponentType = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>The activity class an explicit intent starts inside the app.</summary>
        internal Type ComponentType { get; }

        public Intent SetFlags(ActivityFlags flags)
        {
            this.Flags = flags;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            this.Data = data;
            return this;
        }

        /// <summary>The stand-in device's record of the last intent started that left the app.</summary>
        public static Intent LastStarted { get; set; }

        /// <summary>An intent that leaves the app (browser, map, dialer, settings) prints where it goes.</summary>
        internal void Announce()
        {
            if (this.Action == null)
            {
                return;
            }

            LastStarted = this;

            var data = this.Data?.ToString();
            switch (this.Action)
            {
                case ActionView:
                    if (data != null && data.StartsWith("geo:", StringComparison.OrdinalIgnoreCase))
                    {
                        Console.WriteLine("[Intent] map: " + data);
                    }
                    else
                    {
                        Console.WriteLine("[Intent] web page: " + data);
                    }

                    break;
                case ActionDial:
                    Console.WriteLine("[Intent] dialer: " + data);
                    break;
                case ActionCall:
                    Console.WriteLine("[Intent] call: " + data);
                    break;
                default:
                    Console.WriteLine("[Intent] " + this.Action + (data == null ? string.Empty : " " + data));
                    break;
            }
        }
    }

    public class ActivityNotFoundException : Java.Lang.Throwable
    {
        public ActivityNotFoundException()
        {
        }

        public ActivityNotFoundException(string message)
            : base(message)
        {
        }
    }

    public interface IDialogInterface
    {
        void Dismiss();
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            this.Which = which;
        }

        public int Which { get; }
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);

        int GetInt(string key, int defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor Remove(string key);

        ISharedPreferencesEditor Clear();

        bool Commit();
    }

    /// <summary>
    /// Shared preferences kept as a JSON file, DataDirectory/shared_prefs/NAME.json, so a second start of the
    /// app finds what the first saved. Each read goes to the file.
    /// </summary>
    internal sealed class SharedPreferencesFile : Java.Lang.Object, ISharedPreferences
    {
        private static readonly object FileLock = new object();

        private readonly string name;

        public SharedPreferencesFile(string name)
        {
            this.name = name;
        }

        private string FilePath => Path.Combine(Android.App.Application.DataDirectory, "shared_prefs", this.name + ".json");

        public string GetString(string key, string defValue)
        {
            var values = this.Read();
            // A stored value of another type gives the default here, where Android throws
            // ClassCastException; GetInt below does the same.
            return values.TryGetValue(key, out var value) && value is string text ? text : defValue;
        }

        public int GetInt(string key, int defValue)
        {
            var values = this.Read();
            return values.TryGetValue(key, out var value) && (value is long || value is int) ? Convert.ToInt32(value) : defValue;
        }

        public ISharedPreferencesEditor Edit()
        {
            return new Editor(this);
        }

        private Dictionary<string, object> Read()
        {
            lock (FileLock)
            {
                var path = this.FilePath;
                if (!File.Exists(path))
                {
                    return new Dictionary<string, object>();
                }

                return JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) ?? new Dictionary<string, object>();
            }
        }

        private bool Write(bool clear, List<KeyValuePair<string, object>> changes)
        {
            lock (FileLock)
            {
                var values = clear ? new Dictionary<string, object>() : this.Read();
                foreach (var change in changes)
                {
                    if (change.Value == null)
                    {
                        values.Remove(change.Key);
                    }
                    else
                    {
                        values[change.Key] = change.Value;
                    }
                }

                var path = this.FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
                return true;
            }
        }

        /// <summary>Collects changes; Commit applies a Clear first, then the puts and removes in order (as Android does).</summary>
        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferencesFile owner;
            private readonly List<KeyValuePair<string, object>> changes = new List<KeyValuePair<string, object>>();
            private bool clear;

            public Editor(SharedPreferencesFile owner)
            {
                this.owner = owner;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                this.changes.Add(new KeyValuePair<string, object>(key, value));
                return this;
            }

            public ISharedPreferencesEditor PutInt(string key, int value)
            {
                this.changes.Add(new KeyValuePair<string, object>(key, value));
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                this.changes.Add(new KeyValuePair<string, object>(key, null));
                return this;
            }

            public ISharedPreferencesEditor Clear()
            {
                this.clear = true;
                return this;
            }

            public bool Commit()
            {
                // Always reports true; a failed write throws out of Write, whereas Android's
                // commit returns false.
                var result = this.owner.Write(this.clear, this.changes);
                this.changes.Clear();
                this.clear = false;
                return result;
            }
        }
    }
}
