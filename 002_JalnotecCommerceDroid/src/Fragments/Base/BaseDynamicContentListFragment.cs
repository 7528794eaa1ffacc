using Android.OS;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Droid.Fragments.Base
{
    /// <summary>
    /// Base screen for a page of CMS widgets shown as one list. The subclass names the list in its
    /// layout and sets the adapter after base.OnViewCreated has found it.
    /// </summary>
    public abstract class BaseDynamicContentListFragment<TViewModel> : BaseFragment<TViewModel>
        where TViewModel : MvxViewModel
    {
        protected abstract int ListViewId { get; }

        /// <summary>
        /// These pages are tab roots, so they show no back button.
        /// </summary>
        protected override bool HasBackButton => false;

        /// <summary>
        /// Set in OnViewCreated; null before that or when the layout has no list with ListViewId.
        /// </summary>
        protected MvxListView ListView { get; private set; }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            this.ListView = view.FindViewById<MvxListView>(this.ListViewId);
        }
    }
}
