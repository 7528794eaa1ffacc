// Stands in for Mono.Android: Android.App (Activity, Application, dialogs, notifications, manifest attributes) and the host's lifecycle calls (StandInHost).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        private static Application current;
        private static Context fallbackContext;
        private static string dataDirectory;

        private readonly List<IActivityLifecycleCallbacks> lifecycleCallbacks = new List<IActivityLifecycleCallbacks>();

        private static SynchronizationContext uiThread;
        private static int uiThreadId;

        public Application()
        {
            current = this;
            FollowUiThread();
        }

        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            current = this;
            FollowUiThread();
        }

        /// <summary>
        /// Runs the action at once on the UI thread (the thread that created the Application, as Android's main
        /// looper), else posts it there through that thread's synchronization context; at once when it has none.
        /// </summary>
        public static void RunOnUiThread(Action action)
        {
            if (uiThread == null || Environment.CurrentManagedThreadId == uiThreadId)
            {
                action();
            }
            else
            {
                uiThread.Post(_ => action(), null);
            }
        }

        /// <summary>
        /// Queues the action on the UI thread, to run after what is running there now and after the delay (at once
        /// when there is no UI thread), as a message posted to Android's main looper.
        /// </summary>
        internal static void PostToUiThread(Action action, int delayMilliseconds = 0)
        {
            var looper = uiThread;
            if (looper == null)
            {
                action();
            }
            else if (delayMilliseconds <= 0)
            {
                looper.Post(_ => action(), null);
            }
            else
            {
                System.Threading.Tasks.Task.Delay(delayMilliseconds).ContinueWith(_ => looper.Post(__ => action(), null));
            }
        }

        private static void FollowUiThread()
        {
            uiThread = SynchronizationContext.Current;
            uiThreadId = Environment.CurrentManagedThreadId;
        }

        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);

            void OnActivityStarted(Activity activity);

            void OnActivityResumed(Activity activity);

            void OnActivityPaused(Activity activity);

            void OnActivityStopped(Activity activity);

            void OnActivitySaveInstanceState(Activity activity, Bundle outState);

            void OnActivityDestroyed(Activity activity);
        }

        /// <summary>The app's context: the Application created last, or a bare context before there is one.</summary>
        public static Context Context => (Context)current ?? (fallbackContext ??= new ContextWrapper());

        /// <summary>
        /// The app's data folder (shared preferences live under it). Settable; by default the environment
        /// variable ANDROID_STANDIN_DATA, else "android-standin" under the temp folder.
        /// </summary>
        public static string DataDirectory
        {
            get
            {
                if (dataDirectory == null)
                {
                    var fromEnvironment = Environment.GetEnvironmentVariable("ANDROID_STANDIN_DATA");
                    dataDirectory = string.IsNullOrEmpty(fromEnvironment)
                        ? Path.Combine(Path.GetTempPath(), "android-standin")
                        : fromEnvironment;
                }

                return dataDirectory;
            }

            set
            {
                dataDirectory = value;
            }
        }

        public override Context ApplicationContext => this;

        public virtual void OnCreate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            if (callback != null && !this.lifecycleCallbacks.Contains(callback))
            {
                this.lifecycleCallbacks.Add(callback);
            }
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            this.lifecycleCallbacks.Remove(callback);
        }

        internal void DispatchLifecycle(Action<IActivityLifecycleCallbacks> call)
        {
            foreach (var callback in this.lifecycleCallbacks.ToArray())
            {
                call(callback);
            }
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public class Activity : ContextWrapper
    {
        private Window window;

        public Activity()
        {
        }

        protected Activity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public Application Application => Application.Context as Application;

        public Window Window => this.window ??= new Window(this);

        public IWindowManager WindowManager { get; } = new WindowManagerStandIn();

        /// <summary>The focused view; nothing takes focus on the stand-in.</summary>
        public View CurrentFocus => null;

        public string Title { get; set; }

        public Intent Intent { get; set; }

        /// <summary>True once Finish was called: whoever hosts the activity destroys it.</summary>
        public bool IsFinishing { get; private set; }

        /// <summary>Inflates the layout into the window's content frame, in place of what it held.</summary>
        public virtual void SetContentView(int layoutResID)
        {
            this.Window.Content.RemoveAllViews();
            LayoutInflater.Create(this).Inflate(layoutResID, this.Window.Content, true);
        }

        public View FindViewById(int id)
        {
            return this.Window.DecorView.FindViewById(id);
        }

        public T FindViewById<T>(int id)
            where T : View
        {
            return this.Window.DecorView.FindViewById<T>(id);
        }

        /// <summary>Runs at once on the UI thread (the thread that created the Application), else is posted to it.</summary>
        public void RunOnUiThread(Action action)
        {
            Application.RunOnUiThread(() => action?.Invoke());
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            // The request code is dropped and the result never comes back: unlike Android, this
            // stub never calls OnActivityResult for this request.
            this.StartActivity(intent);
        }

        /// <summary>
        /// The body is empty: no prompt is shown and OnRequestPermissionsResult is never called,
        /// whereas Android asks the user and then reports the outcome through that callback.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
        }

        /// <summary>
        /// Nothing is moved and nonRoot is ignored, so this stub returns true every time; Android
        /// returns false when it does not move the task, for instance when the activity is not the
        /// task's root and nonRoot is false.
        /// </summary>
        public bool MoveTaskToBack(bool nonRoot)
        {
            return true;
        }

        /// <summary>
        /// The body is empty: the activity stays as it is, whereas Android destroys it and creates
        /// a new instance, running the full lifecycle again.
        /// </summary>
        public void Recreate()
        {
        }

        public virtual void Finish()
        {
            this.IsFinishing = true;
        }

        /// <summary>Back finishes the activity unless a subclass handles it.</summary>
        public virtual void OnBackPressed()
        {
            this.Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return false;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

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

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            this.OnCreate(savedInstanceState);
            this.Application?.DispatchLifecycle(callback => callback.OnActivityCreated(this, savedInstanceState));
        }

        internal void PerformStart()
        {
            this.OnStart();
            this.Application?.DispatchLifecycle(callback => callback.OnActivityStarted(this));
        }

        internal void PerformResume()
        {
            this.OnResume();
            this.Application?.DispatchLifecycle(callback => callback.OnActivityResumed(this));
        }

        internal void PerformPause()
        {
            this.OnPause();
            this.Application?.DispatchLifecycle(callback => callback.OnActivityPaused(this));
        }

        internal void PerformStop()
        {
            this.OnStop();
            this.Application?.DispatchLifecycle(callback => callback.OnActivityStopped(this));
        }

        internal void PerformDestroy()
        {
            this.OnDestroy();
            this.Application?.DispatchLifecycle(callback => callback.OnActivityDestroyed(this));
        }

        private sealed class WindowManagerStandIn : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
        }
    }

    /// <summary>
    /// What Android does to an activity and the stand-in leaves to a driver (example/): it runs the lifecycle
    /// calls, which are protected on Activity, and tells the app's activity lifecycle callbacks as Android does.
    /// </summary>
    public static class StandInHost
    {
        public static void Create(Activity activity, Bundle savedInstanceState)
        {
            activity.PerformCreate(savedInstanceState);
        }

        public static void Start(Activity activity)
        {
            activity.PerformStart();
        }

        public static void Resume(Activity activity)
        {
            activity.PerformResume();
        }

        public static void Pause(Activity activity)
        {
            activity.PerformPause();
        }

        public static void Stop(Activity activity)
        {
            activity.PerformStop();
        }

        public static void Destroy(Activity activity)
        {
            activity.PerformDestroy();
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Icon { get; set; }

        public string Label { get; set; }

        public LaunchMode LaunchMode { get; set; }

        public bool MainLauncher { get; set; }

        public string Name { get; set; }

        public bool NoHistory { get; set; }

        public string RoundIcon { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public string Theme { get; set; }

        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private Window window;

        public Dialog(Context context)
        {
            this.Context = context;
        }

        public Context Context { get; }

        public Window Window => this.window ??= new Window(this.Context);

        /// <summary>
        /// The base dialog draws nothing in this stub, while Android puts the dialog's window on
        /// screen.
        /// </summary>
        public virtual void Show()
        {
        }

        /// <summary>
        /// Dismissing the base dialog changes nothing in this stub, while Android removes its
        /// window from the screen.
        /// </summary>
        public virtual void Dismiss()
        {
        }
    }

    /// <summary>
    /// An alert dialog: Show prints its title, message, items and buttons; the last one shown stays reachable
    /// through <see cref="Current"/>, and <see cref="Press(DialogButtonType)"/> or <see cref="Press(int)"/> works it
    /// as a tap would (a button runs its handler and dismisses the dialog; an item index picks a list item).
    /// </summary>
    public class AlertDialog : Dialog
    {
        private readonly Dictionary<DialogButtonType, KeyValuePair<string, EventHandler<DialogClickEventArgs>>> buttons =
            new Dictionary<DialogButtonType, KeyValuePair<string, EventHandler<DialogClickEventArgs>>>();

        private readonly Dictionary<DialogButtonType, Button> buttonViews = new Dictionary<DialogButtonType, Button>();

        protected AlertDialog(Context context)
            : base(context)
        {
        }

        private static readonly List<AlertDialog> Showing = new List<AlertDialog>();

        private View view;

        /// <summary>The dialog shown last and not dismissed since; null when none is open.</summary>
        public static AlertDialog Current
        {
            get
            {
                lock (Showing)
                {
                    return Showing.Count == 0 ? null : Showing[Showing.Count - 1];
                }
            }
        }

        /// <summary>Raised by each Show, after the dialog is printed, for a driver that watches the screen.</summary>
        public static event Action<AlertDialog> Shown;

        public string Title { get; private set; }

        public string Message { get; private set; }

        /// <summary>The custom view set through the builder (a text field, a progress view), else null.</summary>
        public View View => this.view;

        public string[] Items { get; private set; }

        public int CheckedItem { get; private set; } = -1;

        public bool IsShowing { get; private set; }

        private EventHandler<DialogClickEventArgs> ItemHandler { get; set; }

        public override void Show()
        {
            this.IsShowing = true;
            lock (Showing)
            {
                Showing.Remove(this);
                Showing.Add(this);
            }

            Console.WriteLine(this.Describe());
            Shown?.Invoke(this);
        }

        public override void Dismiss()
        {
            this.IsShowing = false;
            lock (Showing)
            {
                Showing.Remove(this);
            }
        }

        /// <summary>The view of a button the dialog has (-1 positive, -2 negative, -3 neutral), else null.</summary>
        public Button GetButton(int whichButton)
        {
            var type = (DialogButtonType)whichButton;
            if (!this.buttons.ContainsKey(type))
            {
                return null;
            }

            if (!this.buttonViews.TryGetValue(type, out var button))
            {
                button = new Button(this.Context) { Text = this.buttons[type].Key };
                this.buttonViews[type] = button;
            }

            return button;
        }

        /// <summary>Taps a button: its handler runs with this dialog as sender, then the dialog closes.</summary>
        public virtual void Press(DialogButtonType which)
        {
            this.buttons.TryGetValue(which, out var button);
            this.Dismiss();
            button.Value?.Invoke(this, new DialogClickEventArgs((int)which));
        }

        /// <summary>Taps a button (-1 positive, -2 negative, -3 neutral) or, for 0 and up, a list item.</summary>
        public void Press(int which)
        {
            if (which < 0)
            {
                this.Press((DialogButtonType)which);
                return;
            }

            this.CheckedItem = which;
            this.ItemHandler?.Invoke(this, new DialogClickEventArgs(which));
        }

        /// <summary>The button texts by type, for a driver to show.</summary>
        public IReadOnlyDictionary<DialogButtonType, string> ButtonTexts
        {
            get
            {
                var texts = new Dictionary<DialogButtonType, string>();
                foreach (var button in this.buttons)
                {
                    texts[button.Key] = button.Value.Key;
                }

                return texts;
            }
        }

        protected virtual string Describe()
        {
            var text = new StringBuilder("[AlertDialog]");
            if (!string.IsNullOrEmpty(this.Title))
            {
                text.Append(' ').Append(this.Title);
            }

            if (this.view != null)
            {
                text.Append(" (").Append(this.view.GetType().Name).Append(')');
            }

            if (!string.IsNullOrEmpty(this.Message))
            {
                text.AppendLine().Append("  ").Append(this.Message);
            }

            if (this.Items != null)
            {
                for (var i = 0; i < this.Items.Length; i++)
                {
                    text.AppendLine().Append("  ").Append(i == this.CheckedItem ? "(*) " : "( ) ").Append(i).Append(": ").Append(this.Items[i]);
                }
            }

            foreach (var type in new[] { DialogButtonType.Positive, DialogButtonType.Neutral, DialogButtonType.Negative })
            {
                if (this.buttons.TryGetValue(type, out var button))
                {
                    text.AppendLine().Append("  [").Append(type).Append("] ").Append(button.Key);
                }
            }

            return text.ToString();
        }

        public class Builder
        {
            private readonly AlertDialog dialog;

            public Builder(Context context)
            {
                this.dialog = new AlertDialog(context);
            }

            /// <summary>
            /// The theme resource id is ignored in this stub, whereas Android styles the dialog
            /// with that theme.
            /// </summary>
            public Builder(Context context, int themeResId)
                : this(context)
            {
            }

            public Builder SetTitle(string title)
            {
                this.dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                this.dialog.Message = message;
                return this;
            }

            /// <summary>
            /// The flag is dropped, so a dialog built here is the same either way; on Android it
            /// decides whether Back or a tap outside the dialog cancels it.
            /// </summary>
            public Builder SetCancelable(bool cancelable)
            {
                return this;
            }

            public Builder SetView(View view)
            {
                this.dialog.view = view;
                return this;
            }

            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                this.dialog.Items = items;
                this.dialog.CheckedItem = checkedItem;
                this.dialog.ItemHandler = handler;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return this.SetButton(DialogButtonType.Positive, text, handler);
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return this.SetButton(DialogButtonType.Negative, text, handler);
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                return this.SetButton(DialogButtonType.Neutral, text, handler);
            }

            /// <summary>
            /// Each call returns the same dialog, so later builder calls still change a dialog that
            /// was already created; Android builds a new dialog on every call.
            /// </summary>
            public AlertDialog Create()
            {
                return this.dialog;
            }

            public AlertDialog Show()
            {
                this.dialog.Show();
                return this.dialog;
            }

            private Builder SetButton(DialogButtonType type, string text, EventHandler<DialogClickEventArgs> handler)
            {
                this.dialog.buttons[type] = new KeyValuePair<string, EventHandler<DialogClickEventArgs>>(text, handler);
                return this;
            }
        }
    }

    /// <summary>A date picker dialog: shows like an alert; pressing Positive sets the picked (initial) date.</summary>
    public class DatePickerDialog : AlertDialog
    {
        private readonly EventHandler<DateSetEventArgs> dateSet;

        public DatePickerDialog(Context context, int themeResId, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth)
            : base(context)
        {
            this.dateSet = callBack;
            this.DatePicker = new DatePicker(context) { Year = year, Month = monthOfYear, DayOfMonth = dayOfMonth };
        }

        public DatePicker DatePicker { get; }

        public override void Press(DialogButtonType which)
        {
            this.Dismiss();
            if (which == DialogButtonType.Positive)
            {
                var picker = this.DatePicker;
                this.dateSet?.Invoke(this, new DateSetEventArgs(picker.Year, picker.Month, picker.DayOfMonth));
            }
        }

        protected override string Describe()
        {
            var picker = this.DatePicker;
            return string.Format("[DatePickerDialog] {0:D4}-{1:D2}-{2:D2}", picker.Year, picker.Month + 1, picker.DayOfMonth);
        }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth)
            {
                this.Year = year;
                this.MonthOfYear = monthOfYear;
                this.DayOfMonth = dayOfMonth;
            }

            public int Year { get; }

            public int MonthOfYear { get; }

            public int DayOfMonth { get; }

            public DateTime Date => new DateTime(this.Year, this.MonthOfYear + 1, this.DayOfMonth);
        }
    }

    public enum NotificationImportance
    {
        Default = 3,
    }

    /// <summary>A built notification: what the builder was given.</summary>
    public class Notification : Java.Lang.Object
    {
        internal Notification(string channelId, string title, string text, int smallIcon, bool autoCancel)
        {
            this.ChannelId = channelId;
            this.Title = title;
            this.Text = text;
            this.SmallIcon = smallIcon;
            this.AutoCancel = autoCancel;
        }

        public string ChannelId { get; }

        public string Title { get; }

        public string Text { get; }

        public int SmallIcon { get; }

        public bool AutoCancel { get; }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            this.Id = id;
            this.Name = name;
            this.Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }
    }

    /// <summary>
    /// The device's notification service: it keeps the channels created (creating one whose id exists does
    /// nothing) and the notifications shown, and prints each. As from API 26, a notification whose channel does not
    /// exist is not shown (it is printed as dropped and not kept).
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        private static readonly object Gate = new object();
        private static readonly List<NotificationChannel> CreatedChannels = new List<NotificationChannel>();
        private static readonly List<KeyValuePair<int, Notification>> ShownNotifications = new List<KeyValuePair<int, Notification>>();

        /// <summary>The channels created on the device, oldest first.</summary>
        public static IReadOnlyList<NotificationChannel> Channels
        {
            get
            {
                lock (Gate)
                {
                    return CreatedChannels.ToArray();
                }
            }
        }

        /// <summary>Every notification shown (id passed to Notify, notification), oldest first.</summary>
        public static IReadOnlyList<KeyValuePair<int, Notification>> Shown
        {
            get
            {
                lock (Gate)
                {
                    return ShownNotifications.ToArray();
                }
            }
        }

        public static NotificationManager FromContext(Context context)
        {
            return new NotificationManager();
        }

        /// <summary>
        /// The name and importance of a channel that already exists are left as they were; Android
        /// can update an existing channel's name and importance through this call.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Gate)
            {
                if (CreatedChannels.Exists(created => created.Id == channel.Id))
                {
                    return;
                }

                CreatedChannels.Add(channel);
            }

            Console.WriteLine($"[NotificationChannel] {channel.Id} ({channel.Name}, {channel.Importance})");
        }

        /// <summary>
        /// Each call adds a new entry to Shown, even when the id was used before; Android replaces
        /// the notification shown under the same id instead of adding a second one.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            lock (Gate)
            {
                if (!CreatedChannels.Exists(created => created.Id == notification.ChannelId))
                {
                    Console.WriteLine($"[Notification] dropped: no channel {notification.ChannelId}");
                    return;
                }

                ShownNotifications.Add(new KeyValuePair<int, Notification>(id, notification));
            }

            Console.WriteLine($"[Notification {id}] {notification.ChannelId}: {notification.Title} - {notification.Text}");
        }
    }
}
