// Stands in for the AndroidX Fragment binding (Xamarin.AndroidX.Fragment): AndroidX.Fragment.App, and the host's fragment view calls (StandInFragmentHost).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        public Fragment()
        {
        }

        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>The activity whose fragment manager holds the fragment; null before it is added.</summary>
        public FragmentActivity Activity { get; internal set; }

        public Context Context => this.Activity;

        /// <summary>The view OnCreateView returned, while the fragment has one.</summary>
        public View View { get; internal set; }

        public string Tag { get; internal set; }

        /// <summary>The id of the container view the fragment was placed in.</summary>
        public int Id { get; internal set; }

        public Bundle Arguments { get; set; }

        public bool RetainInstance { get; set; }

        public static Fragment Instantiate(Context context, string fname)
        {
            return null;
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity()
        {
        }

        protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        private FragmentManager supportFragmentManager;

        public FragmentManager SupportFragmentManager => this.supportFragmentManager ??= new FragmentManager(this);

        /// <summary>The activity's fragments are destroyed with it and leave it (their Activity is null).</summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.supportFragmentManager?.DestroyFragments();
        }
    }

    /// <summary>
    /// Keeps the fragments added to its activity, each with the container id and tag it was placed with. A
    /// committed transaction takes effect at once; running the fragments' lifecycle is left to whoever hosts the
    /// activity (StandInFragmentHost).
    /// </summary>
    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity host;
        private readonly List<Fragment> fragments = new List<Fragment>();

        internal FragmentManager(FragmentActivity host)
        {
            this.host = host;
        }

        /// <summary>The fragments added, in the order they were placed.</summary>
        public IList<Fragment> Fragments => this.fragments.ToList();

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        public Fragment FindFragmentById(int id)
        {
            return this.fragments.LastOrDefault(fragment => fragment.Id == id);
        }

        public Fragment FindFragmentByTag(string tag)
        {
            return this.fragments.LastOrDefault(fragment => fragment.Tag == tag);
        }

        internal void Replace(int containerViewId, Fragment fragment, string tag)
        {
            this.fragments.RemoveAll(added => added == fragment || added.Id == containerViewId);
            fragment.Id = containerViewId;
            fragment.Tag = tag;
            fragment.Activity = this.host;
            this.fragments.Add(fragment);
        }

        internal void Remove(Fragment fragment)
        {
            this.fragments.Remove(fragment);
        }

        internal void DestroyFragments()
        {
            this.fragments.ForEach(fragment => fragment.Activity = null);
            this.fragments.Clear();
        }
    }

    /// <summary>Collects replaces and removes; the commit applies them in order. The back stack is not kept.</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private readonly List<Action> operations = new List<Action>();

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            this.operations.Add(() => this.manager.Replace(containerViewId, fragment, tag));
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            this.operations.Add(() => this.manager.Remove(fragment));
            return this;
        }

        public FragmentTransaction AddToBackStack(string name)
        {
            return this;
        }

        public int CommitAllowingStateLoss()
        {
            foreach (var operation in this.operations)
            {
                operation();
            }

            this.operations.Clear();
            return 0;
        }
    }

    /// <summary>
    /// What Android does to a placed fragment's view and the stand-in leaves to a driver (example/). CreateView runs
    /// OnCreateView with a layout inflater of the fragment's activity and the container view (the view with the
    /// fragment's container id in that activity, or null), keeps the view as the fragment's View, adds it to the
    /// container and runs OnViewCreated; DestroyView runs OnDestroyView and takes the view out.
    /// </summary>
    public static class StandInFragmentHost
    {
        public static View CreateView(Fragment fragment)
        {
            var activity = fragment.Activity;
            var container = activity?.FindViewById(fragment.Id) as ViewGroup;
            var inflater = (activity ?? Android.App.Application.Context).GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            var view = fragment.OnCreateView(inflater, container, null);
            fragment.View = view;
            if (view != null)
            {
                container?.AddView(view);
                fragment.OnViewCreated(view, null);
            }

            return view;
        }

        public static void DestroyView(Fragment fragment)
        {
            fragment.OnDestroyView();
            if (fragment.View?.Parent is ViewGroup parent)
            {
                parent.RemoveView(fragment.View);
            }

            fragment.View = null;
        }
    }

    public abstract class FragmentPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        protected FragmentPagerAdapter(FragmentManager fm)
        {
        }

        public abstract Fragment GetItem(int position);
    }
}
