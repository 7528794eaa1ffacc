using Android.OS;
using Android.Views;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Droid.Fragments.Base
{
    /// <summary>
    /// Base screen of one list under a toolbar with a back button and the view model's title. The
    /// subclass gives listItems its adapter after base.OnViewCreated has found it.
    /// </summary>
    public abstract class BaseActionToolbarListViewItemFragment<TViewModel> : BaseFragment<TViewModel>
        where TViewModel : MvxViewModel
    {
        /// <summary>
        /// Set in OnViewCreated.
        /// </summary>
        protected MvxListView listItems;

        protected override int FragmentId => Resource.Layout.fragment_action_toolbar_list;

        protected override bool HasBackButton => true;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            this.listItems = view.FindViewById<MvxListView>(Resource.Id.listItems);

            var toolbar = view.FindViewById<DefaultToolbar>(Resource.Id.actionToolbar);
            toolbar.HasBackButton = this.HasBackButton;
            toolbar.HasListOptions = false;

            // Bound through ViewModelBase, so every TViewModel here has to derive from it.
            var bindingSet = this.CreateBindingSet<BaseActionToolbarListViewItemFragment<TViewModel>, ViewModelBase>();
            bindingSet.Bind(toolbar).For(t => t.TitleText).To(vm => vm.Title);
            bindingSet.Apply();
        }
    }
}
