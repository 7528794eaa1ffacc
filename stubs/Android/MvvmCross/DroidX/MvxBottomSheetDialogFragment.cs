// Stands in for MvvmCross's Material support (MvvmCross.DroidX.Material): a bottom sheet dialog fragment showing a view model.
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Google.Android.Material.BottomSheet;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;

namespace MvvmCross.DroidX.Material
{
    /// <summary>
    /// Like MvxFragment: the view model is the DataContext, is told about the fragment's life,
    /// and BindingInflate uses the inflater handed to OnCreateView.
    /// </summary>
    public class MvxBottomSheetDialogFragment<TViewModel> : BottomSheetDialogFragment, IMvxFragmentView
        where TViewModel : class, IMvxViewModel
    {
        public MvxBottomSheetDialogFragment()
        {
            this.BindingContext = new MvxAndroidBindingContext(null);
        }

        protected MvxBottomSheetDialogFragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            this.BindingContext = new MvxAndroidBindingContext(null);
        }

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

        public TViewModel ViewModel
        {
            get => this.DataContext as TViewModel;
            set => this.DataContext = value;
        }

        IMvxViewModel MvvmCross.Views.IMvxView.ViewModel
        {
            get => this.ViewModel;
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

        public override void OnStart()
        {
            base.OnStart();
            this.ViewModel?.ViewAppearing();
        }

        public override void OnResume()
        {
            base.OnResume();
            this.ViewModel?.ViewAppeared();
        }

        public override void OnPause()
        {
            this.ViewModel?.ViewDisappearing();
            base.OnPause();
        }

        public override void OnStop()
        {
            // This stub has no OnDestroy override, so the view model never gets ViewDestroy,
            // unlike MvvmCross fragments, which call it when the fragment is destroyed.
            this.ViewModel?.ViewDisappeared();
            base.OnStop();
        }
    }
}
