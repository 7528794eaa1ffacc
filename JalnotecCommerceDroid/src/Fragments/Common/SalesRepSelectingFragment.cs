/*
 * Shows the screen for SalesRepSelectingViewModel. It gives its BaseFragment parent only a layout
 * resource id and a back-button flag. Everything else comes from that parent and the bound view
 * model.
 */
using Android.Runtime;
using MvvmCross.Binding.BindingContext;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Droid.Presenters;

namespace Jalnotec.Commerce.Droid.Fragments.Common
{
    [FullscreenFragmentPresentation(ActivityHostViewModelType = typeof(MainViewModel), FragmentContentId = Resource.Id.fullscreen, AddToBackStack = false, IsCacheableFragment = false)]
    [Register("SalesRepSelectingFragment")]
    public class SalesRepSelectingFragment : BaseFragment<SalesRepSelectingViewModel>
    {
	    /// <summary>
	    /// UserSelectingFragment returns this same layout id, so editing Fragment_SalesRepSelection
	    /// changes both screens.
	    /// </summary>
	    protected override int FragmentId => Resource.Layout.Fragment_SalesRepSelection;

	    protected override bool HasBackButton => true;
    }
}
