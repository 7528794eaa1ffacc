/*
 * Languages settings screen whose own code sets up a white toolbar with a back button, the primary
 * color and no list options. It also binds the toolbar title to the view model's Title.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Settings;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Plugin.Color.Platforms.Android;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalnotec.Commerce.Droid.Fragments.Settings
{
    /// <summary>
    /// Both forms of addToBackStack are false, so the screen is never put on the back stack and is
    /// not cached.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), 2131296508,
        addToBackStack: false, AddToBackStack = false, IsCacheableFragment = false)]
    [Register("jalnotec.commerce.droid.fragments.LanguagesFragment")]
    public class LanguagesFragment : BaseFragment<LanguagesViewModel>
    {
        protected override bool HasBackButton => true;

        protected override int FragmentId => 2131493003;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            var toolbar = (DefaultWhiteToolbar)View.FindViewById(2131297195);
            // The back button is set to true directly rather than from HasBackButton, which has
            // the same value.
            toolbar.HasBackButton = true;
            toolbar.HasListOptions = false;
            toolbar.PrimaryColor = AppColors.PrimaryColor.ToNativeColor();

            var bindingSet = this.CreateBindingSet<LanguagesFragment, LanguagesViewModel>();
            bindingSet.Bind(toolbar).For(nameof(DefaultWhiteToolbar.TitleText)).To(vm => vm.Title);
            bindingSet.Apply();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Delegates unchanged to the base implementation.
            return base.OnCreateView(inflater, container, savedInstanceState);
        }
    }
}
