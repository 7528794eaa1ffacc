/*
 * Shows the screen for UserSelectingViewModel using the sales-rep selection layout, and hides the
 * host activity's toolbar while the fragment is started. OnStart finds the activity toolbar, saves
 * its visibility and sets it to Gone. OnStop puts the saved value back, so the two calls pair up
 * through the toolbar and activityToolbarState fields.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using MvvmCross.Binding.BindingContext;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Droid.Presenters;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Account;
using Jalnotec.Commerce.Core.ViewModels.Menu;

namespace Jalnotec.Commerce.Droid.Fragments.Common
{
    [FullscreenFragmentPresentation(ActivityHostViewModelType = typeof(MainViewModel), FragmentContentId = Resource.Id.fullscreen, AddToBackStack = false, IsCacheableFragment = false)]
    [Register("UserSelectingFragment")]
    public class UserSelectingFragment : BaseFragment<UserSelectingViewModel>
    {
        private Toolbar toolbar;
        /// <summary>
        /// This is the visibility the activity toolbar had before OnStart hid it, and it only means
        /// something when toolbar is non-null.
        /// </summary>
        private ViewStates activityToolbarState;

        protected override int FragmentId => Resource.Layout.Fragment_SalesRepSelection;

        protected override bool HasBackButton => true;

        public override void OnStart()
        {
            base.OnStart();
            toolbar = Activity.FindViewById<Toolbar>( Resource.Id.toolbar );
            if (toolbar != null)
            {
                // The visibility is saved before hiding so OnStop restores whatever state the
                // activity had, rather than forcing Visible.
                activityToolbarState = toolbar.Visibility;
                toolbar.Visibility = ViewStates.Gone;
            }
        }

        public override void OnStop()
        {
            base.OnStop();
            if (toolbar != null)
            {
                // This is skipped when the activity has no view with the toolbar id, because
                // nothing was hidden then.
                toolbar.Visibility = activityToolbarState;
            }
        }
    }
}
