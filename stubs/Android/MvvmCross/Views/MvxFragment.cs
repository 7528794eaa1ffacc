// Stands in for MvvmCross's Android fragments (MvvmCross.Platforms.Android.Views.Fragments): MvxFragment, IMvxFragmentView and fragment helpers.
using System;
using System.Reflection;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Fragment.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Views.Fragments
{
    public interface IMvxFragmentView : IMvxView, IMvxAndroidBindingContextOwner
    {
    }

    /// <summary>
    /// A fragment showing the view model in its DataContext. It tells the view model about its
    /// life (OnCreate: ViewCreated, OnResume: ViewAppearing then ViewAppeared, OnPause:
    /// ViewDisappearing, OnStop: ViewDisappeared), so a fragment the app resumes itself, such as
    /// one uncovered by an overlay, refreshes its view model too.
    /// </summary>
    public class MvxFragment : Fragment, IMvxFragmentView
    {
        public MvxFragment()
        {
            this.BindingContext = new MvxAndroidBindingContext(null);
        }

        protected MvxFragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            this.BindingContext = new MvxAndroidBindingContext(null);
        }

        /// <summary>
        /// Inflates with the inflater handed to OnCreateView.
        /// </summary>
        public IMvxAndroidBindingContext BindingContext { get; set; }

        IMvxBindingContext IMvxBindingContextOwner.BindingContext
        {
            get => this.BindingContext;
            set => this.BindingContext = (IMvxAndroidBindingContext)value;
        }

        public object DataContext
        {
            get => this.BindingContext.DataContext;
            set => this.BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => this.DataContext as IMvxViewModel;
            set => this.DataContext = value;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.ViewModel?.ViewCreated();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (this.BindingContext is MvxAndroidBindingContext bindingContext)
            {
                bindingContext.LayoutInflater = inflater;
            }

            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnResume()
        {
            base.OnResume();
            this.ViewModel?.ViewAppearing();
            this.ViewModel?.ViewAppeared();
        }

        public override void OnPause()
        {
            this.ViewModel?.ViewDisappearing();
            base.OnPause();
        }

        public override void OnStop()
        {
            this.ViewModel?.ViewDisappeared();
            base.OnStop();
        }

        /// <summary>
        /// The bindings made on the view end with it; a new view binds again.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            this.BindingContext.ClearAllBindings();
        }
    }

    public static class MvxFragmentExtensions
    {
        /// <summary>
        /// Gives the fragment a binding context when it has none (the saved state is not read).
        /// </summary>
        public static void EnsureBindingContextIsSet(this IMvxFragmentView fragmentView, Bundle savedInstanceState = null)
        {
            if (fragmentView.BindingContext == null)
            {
                fragmentView.BindingContext = new MvxAndroidBindingContext(null);
            }
        }

        public static Fragment ToFragment(this IMvxFragmentView fragmentView)
        {
            return fragmentView as Fragment;
        }

        /// <summary>
        /// The name in the type's [Register], else its full .NET name.
        /// </summary>
        public static string FragmentJavaName(this Type fragmentType)
        {
            return fragmentType.GetCustomAttribute<RegisterAttribute>(false)?.Name ?? fragmentType.FullName;
        }
    }
}
