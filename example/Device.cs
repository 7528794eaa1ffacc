namespace Jalnotec.Commerce.Example
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Runtime;
    using AndroidX.Fragment.App;
    using Jalnotec.Commerce.Droid;
    using MvvmCross;
    using MvvmCross.Platforms.Android.Presenters;
    using MvvmCross.Platforms.Android.Views.Fragments;
    using MvvmCross.Views;

    /// <summary>
    /// Android's part and no more: creates the app's Application and runs OnCreate, starts the launcher activity,
    /// and then, each time the presenter records a view, creates that activity or fragment with its view model and
    /// runs its lifecycle as Android would (activities through StandInHost, fragments placed in a fragment manager
    /// through StandInFragmentHost). Everything runs on one thread, the stand-in's UI thread (UiLoop).
    /// </summary>
    public sealed class Device
    {
        private readonly List<Activity> activities = new List<Activity>();
        private readonly Dictionary<Activity, MvxPresentedView> activityRecords = new Dictionary<Activity, MvxPresentedView>();
        private readonly HashSet<MvxPresentedView> launchedRecords = new HashSet<MvxPresentedView>();
        private readonly Dictionary<Fragment, object> shownFragments = new Dictionary<Fragment, object>();
        private readonly HashSet<Fragment> createdFragments = new HashSet<Fragment>();
        private MvxAndroidViewPresenter followed;
        private bool syncing;

        public Application Application { get; private set; }

        /// <summary>The activity on top of the back stack, or null.</summary>
        public Activity Top => this.activities.LastOrDefault();

        /// <summary>The view (MvvmCross) fragment placed last among those shown in the top activity, or null.</summary>
        public Fragment TopFragment =>
            (this.Top as FragmentActivity)?.SupportFragmentManager.Fragments.LastOrDefault(fragment => fragment is IMvxView && this.shownFragments.ContainsKey(fragment));

        /// <summary>What the user sees: the top fragment's view model, else the top activity's.</summary>
        public object CurrentViewModel => (this.TopFragment as IMvxView)?.ViewModel ?? (this.Top as IMvxView)?.ViewModel;

        public string CurrentViewName =>
            this.Top == null ? "(no activity)" : (this.TopFragment == null ? string.Empty : this.TopFragment.GetType().Name + " in ") + this.Top.GetType().Name;

        /// <summary>The setup's presenter; from the first look on, each of its changes is synced on the UI thread.</summary>
        private MvxAndroidViewPresenter Presenter
        {
            get
            {
                var presenter = Mvx.IoCProvider != null && Mvx.IoCProvider.TryResolve<IMvxAndroidViewPresenter>(out var found) ? found as MvxAndroidViewPresenter : null;
                if (presenter != null && presenter != this.followed)
                {
                    this.followed = presenter;
                    presenter.Changed += (sender, args) => Application.RunOnUiThread(() => this.Sync());
                }

                return presenter;
            }
        }

        /// <summary>Creates MainApplication (as Android does, through its JNI constructor) and the launcher activity.</summary>
        public void Start()
        {
            this.Application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            Report("MainApplication.OnCreate", () => this.Application.OnCreate());

            var launcher = typeof(MainApplication).Assembly.GetTypes()
                .Single(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            this.Launch((Activity)Activator.CreateInstance(launcher), null, null);
            this.Sync();
        }

        /// <summary>
        /// Brings the views in line with the presenter: launches activities it recorded, destroys those it closed
        /// or that finished, and runs the lifecycle of fragments placed in or taken out of the top activity.
        /// True when anything changed.
        /// </summary>
        public bool Sync()
        {
            // A change made by a lifecycle call of this sync is taken up by its next round.
            if (this.syncing)
            {
                return false;
            }

            this.syncing = true;
            try
            {
                var changed = false;
                for (var round = 0; round < 20; round++)
                {
                    var step = this.SyncActivities() | this.SyncFragments();
                    changed |= step;
                    if (!step)
                    {
                        break;
                    }
                }

                return changed;
            }
            finally
            {
                this.syncing = false;
            }
        }

        private bool SyncActivities()
        {
            var presenter = this.Presenter;
            var records = presenter?.PresentedViews ?? new List<MvxPresentedView>();

            // Finished (Back, Finish) or closed through navigation: destroyed, the one beneath comes back.
            var gone = this.activities
                .Where(activity => activity.IsFinishing || (this.activityRecords.TryGetValue(activity, out var record) && !records.Contains(record)))
                .ToList();
            foreach (var activity in gone)
            {
                this.Destroy(activity);
            }

            var fresh = records.Where(record => record.IsActivity && !this.launchedRecords.Contains(record)).ToList();
            foreach (var record in fresh)
            {
                this.launchedRecords.Add(record);
                if (!this.BringUp(record))
                {
                    this.Launch((Activity)Activator.CreateInstance(record.ViewType), record.ViewModel, record);
                }
            }

            if (gone.Count > 0 && fresh.Count == 0 && this.Top != null)
            {
                Report(this.Top.GetType().Name + ".OnStart/OnResume", () =>
                {
                    StandInHost.Start(this.Top);
                    StandInHost.Resume(this.Top);
                });
            }

            return gone.Count > 0 || fresh.Count > 0;
        }

        private void Launch(Activity activity, object viewModel, MvxPresentedView record)
        {
            var previous = this.Top;
            if (previous != null)
            {
                Report(previous.GetType().Name + ".OnPause", () => StandInHost.Pause(previous));
            }

            activity.Intent = record?.Intent ?? new Intent(this.Application, activity.GetType());
            if (viewModel != null)
            {
                ((IMvxView)activity).ViewModel = (MvvmCross.ViewModels.IMvxViewModel)viewModel;
            }

            this.activities.Add(activity);
            if (record != null)
            {
                this.activityRecords[activity] = record;
            }

            var name = activity.GetType().Name;
            Report(name + ".OnCreate", () => StandInHost.Create(activity, null));
            Report(name + ".OnStart", () => StandInHost.Start(activity));
            Report(name + ".OnResume", () => StandInHost.Resume(activity));

            if (previous != null && this.activities.Contains(previous))
            {
                Report(previous.GetType().Name + ".OnStop", () => StandInHost.Stop(previous));
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    previous.Finish();
                }
            }
        }

        private void Destroy(Activity activity)
        {
            var wasTop = activity == this.Top;
            var name = activity.GetType().Name;
            this.TakeDownFragments(activity);
            if (wasTop)
            {
                Report(name + ".OnPause", () => StandInHost.Pause(activity));
                Report(name + ".OnStop", () => StandInHost.Stop(activity));
            }

            Report(name + ".OnDestroy", () => StandInHost.Destroy(activity));
            this.activities.Remove(activity);
            this.activityRecords.Remove(activity);
        }

        /// <summary>
        /// What Android does with the activity's launch mode and the intent's flags before it makes an activity: a
        /// new task (ClearTask) destroys every activity; single top reuses the activity on top when it is of the
        /// type; single task, or clear top with single top, reuses the latest one of the type and destroys those
        /// over it. A reused activity gets the new intent (and its view model) and comes back. True when an
        /// activity was reused, so none is made.
        /// </summary>
        private bool BringUp(MvxPresentedView record)
        {
            var flags = record.Intent?.Flags ?? 0;
            if (flags.HasFlag(ActivityFlags.ClearTask))
            {
                this.activities.ToList().ForEach(this.Destroy);
                return false;
            }

            var mode = record.ViewType.GetCustomAttribute<ActivityAttribute>()?.LaunchMode;
            var singleTop = mode == LaunchMode.SingleTop || flags.HasFlag(ActivityFlags.SingleTop);
            var existing = this.activities.LastOrDefault(activity => activity.GetType() == record.ViewType);
            if (existing == null || !(mode == LaunchMode.SingleTask || singleTop && (existing == this.Top || flags.HasFlag(ActivityFlags.ClearTop))))
            {
                return false;
            }

            var over = this.activities.Skip(this.activities.IndexOf(existing) + 1).ToList();
            over.ForEach(this.Destroy);
            var name = existing.GetType().Name;
            if (over.Count == 0)
            {
                Report(name + ".OnPause", () => StandInHost.Pause(existing));
            }

            existing.Intent = record.Intent;
            if (record.ViewModel != null)
            {
                ((IMvxView)existing).ViewModel = record.ViewModel;
                this.activityRecords[existing] = record;
            }

            if (over.Count > 0)
            {
                Report(name + ".OnStart", () => StandInHost.Start(existing));
            }

            Report(name + ".OnResume", () => StandInHost.Resume(existing));
            return true;
        }

        private bool SyncFragments()
        {
            var changed = false;
            foreach (var activity in this.activities.Where(activity => activity != this.Top).ToList())
            {
                changed |= this.TakeDownFragments(activity);
            }

            if (!(this.Top is FragmentActivity top))
            {
                return changed;
            }

            var placed = top.SupportFragmentManager.Fragments;
            foreach (var fragment in this.shownFragments.Keys.Where(fragment => fragment.Activity == top && !placed.Contains(fragment)).ToList())
            {
                this.TakeDown(fragment);
                changed = true;
            }

            foreach (var fragment in placed)
            {
                var viewModel = (fragment as IMvxView)?.ViewModel;
                if (this.shownFragments.TryGetValue(fragment, out var shownWith) && shownWith == viewModel)
                {
                    continue;
                }

                if (this.shownFragments.ContainsKey(fragment))
                {
                    this.TakeDown(fragment);
                }

                this.shownFragments[fragment] = viewModel;
                var name = fragment.GetType().Name;
                if (this.createdFragments.Add(fragment))
                {
                    Report(name + ".OnCreate", () => fragment.OnCreate(null));
                }

                Report(name + ".OnCreateView/OnViewCreated", () => StandInFragmentHost.CreateView(fragment));
                Report(name + ".OnStart", () => fragment.OnStart());
                Report(name + ".OnResume", () => fragment.OnResume());
                changed = true;
            }

            return changed;
        }

        private bool TakeDownFragments(Activity activity)
        {
            var shown = this.shownFragments.Keys.Where(fragment => fragment.Activity == activity).ToList();
            foreach (var fragment in shown)
            {
                this.TakeDown(fragment);
            }

            return shown.Count > 0;
        }

        private void TakeDown(Fragment fragment)
        {
            var name = fragment.GetType().Name;
            this.shownFragments.Remove(fragment);
            Report(name + ".OnPause", () => fragment.OnPause());
            Report(name + ".OnStop", () => fragment.OnStop());
            Report(name + ".OnDestroyView", () => StandInFragmentHost.DestroyView(fragment));
        }

        /// <summary>Runs one lifecycle call; what the view's code throws is printed, as a crash report would be.</summary>
        private static void Report(string what, Action action)
        {
            if (Environment.GetEnvironmentVariable("EXAMPLE_TRACE") == "1")
            {
                Console.WriteLine("[lifecycle] " + what);
            }

            try
            {
                action();
            }
            catch (Exception e)
            {
                UiLoop.PrintError(what, e);
            }
        }
    }

    /// <summary>
    /// The stand-in's UI thread: a synchronization context whose work runs on the thread that pumps it, so the app's
    /// awaits come back to that thread as they would on Android's main looper.
    /// </summary>
    public sealed class UiLoop : SynchronizationContext
    {
        private readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> queue =
            new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();

        private readonly int threadId = Environment.CurrentManagedThreadId;

        public static void PrintError(string what, Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null || e is AggregateException && e.InnerException != null)
            {
                e = e.InnerException;
            }

            var frame = e.StackTrace?.Split('\n').Select(line => line.Trim()).FirstOrDefault(line => line.Length > 0);
            Console.WriteLine($"[error] {what}: {e.GetType().Name}: {e.Message}{(frame == null ? string.Empty : " (" + frame + ")")}");
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            this.queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == this.threadId)
            {
                d(state);
                return;
            }

            using (var done = new ManualResetEventSlim())
            {
                this.Post(_ => { try { d(state); } finally { done.Set(); } }, null);
                done.Wait();
            }
        }

        /// <summary>Runs what is queued, waiting up to the timeout for the first item; true when anything ran.</summary>
        public bool RunPending(int timeoutMilliseconds)
        {
            var ran = false;
            while (this.queue.TryTake(out var work, ran ? 0 : timeoutMilliseconds))
            {
                ran = true;
                try
                {
                    work.Key(work.Value);
                }
                catch (Exception e)
                {
                    PrintError("UI thread", e);
                }
            }

            return ran;
        }
    }
}
