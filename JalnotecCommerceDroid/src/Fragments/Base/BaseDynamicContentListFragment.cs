using Android.OS;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core.ViewModels;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Fragments.Base
{
    /// <summary>
    /// Base screen for a page of CMS widgets shown as one list. The subclass names the list in its
    /// layout and sets the adapter after base.OnViewCreated has found it. The layout also holds the
    /// admin toolbar, shown while a content administrator is signed in.
    /// </summary>
    public abstract class BaseDynamicContentListFragment<TViewModel> : BaseFragment<TViewModel>
        where TViewModel : BaseDynamicContentViewModel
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

            var switchButton = view.FindViewById<Button>(Resource.Id.switchContentModeButton);
            var refreshButton = view.FindViewById<Button>(Resource.Id.refreshContentButton);
            var set = this.CreateBindingSet<BaseDynamicContentListFragment<TViewModel>, TViewModel>();
            set.Bind(view.FindViewById(Resource.Id.adminToolbar)).For("Visibility").To(vm => vm.IsAdminToolbarVisible).WithConversion("Visibility");
            set.Bind(view.FindViewById<TextView>(Resource.Id.contentModeTitle)).For(v => v.Text).To(vm => vm.ContentModeTitle);
            set.Bind(switchButton).For(v => v.Text).To(vm => vm.SwitchContentModeButtonTitle);
            set.Bind(switchButton).To(vm => vm.SwitchContentModeCommand);
            set.Bind(refreshButton).For(v => v.Text).To(vm => vm.RefreshContentButtonTitle);
            set.Bind(refreshButton).For(v => v.Enabled).To(vm => vm.IsRefreshButtonDisabled).WithConversion("Not");
            set.Bind(refreshButton).To(vm => vm.RefreshContentCommand);
            set.Apply();
        }
    }
}
