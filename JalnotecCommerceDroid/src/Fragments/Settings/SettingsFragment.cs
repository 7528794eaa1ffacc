/*
 * Settings screen that sets up a white toolbar whose title follows the view model. It then fills a
 * list from the view model's DataSource through the ListViewGroup converter. A private adapter
 * picks a row template for each item: group headers, plain menu options and switch items each get
 * their own template, and anything else becomes a row with a fixed 16dp height.
 */
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Settings;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Droid.Utilities;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Plugin.Color.Platforms.Android;
using Android.Content;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace Jalnotec.Commerce.Droid.Fragments.Settings
{
    [MvxFragmentPresentation(typeof(MainViewModel), 2131296508,
        addToBackStack: false, AddToBackStack = false, IsCacheableFragment = false)]
    [Register("jalnotec.commerce.droid.fragments.SettingsFragment")]
    public class SettingsFragment : BaseFragment<SettingsViewModel>
    {
        protected override bool HasBackButton => true;

        protected override int FragmentId => 2131493202;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            SetupToolbar();
            SetupMenuListView();
        }

        private void SetupToolbar()
        {
            var toolbar = (DefaultWhiteToolbar)View.FindViewById(2131297195);
            toolbar.HasBackButton = true;
            toolbar.HasListOptions = false;
            toolbar.PrimaryColor = AppColors.PrimaryColor.ToNativeColor();

            // The toolbar title is bound rather than set once, so later Title changes in the view
            // model update it.
            var bindingSet = this.CreateBindingSet<SettingsFragment, SettingsViewModel>();
            bindingSet.Bind(toolbar).For(nameof(DefaultWhiteToolbar.TitleText)).To(vm => vm.Title);
            bindingSet.Apply();
        }

        private void SetupMenuListView()
        {
            var menuListView = View.FindViewById<MvxListView>(2131297063);
            var bindingContext = (IMvxAndroidBindingContext)BindingContext;
            // The fragment's binding context is handed to the adapter for inflating and binding
            // its row templates.
            var adapter = new SettingsMenuAdapter(Activity, bindingContext);
            menuListView.Adapter = adapter;

            var bindingSet = this.CreateBindingSet<SettingsFragment, SettingsViewModel>();
            // Items reach the adapter only after the ListViewGroup conversion. GetBindableView
            // treats FlatListCellViewModel items specially and gives any other item the fallback
            // template.
            bindingSet.Bind(adapter).For(o => o.ItemsSource).To(vm => vm.DataSource).WithConversion("ListViewGroup", null);
            bindingSet.Apply();
        }

        private class SettingsMenuAdapter : MvxAdapter
        {
            public SettingsMenuAdapter(Context context, IMvxAndroidBindingContext bindingContext)
                : base(context,
                    bindingContext)
            {
            }

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                if(dataContext is FlatListCellViewModel viewModel)
                {
                    MvxFrameControl view = null;
                    // A non-empty GroupTitle marks a header row, which is bound to the wrapper
                    // itself. An empty one means a content row whose inner ViewModel picks the
                    // template.
                    if (string.IsNullOrEmpty(viewModel.GroupTitle))
                    {
                        if (viewModel.ViewModel is DefaultMenuOptionViewModel)
                        {
                            // Option and switch rows are bound to the inner ViewModel, not to the
                            // wrapper, so their templates see its properties directly.
                            view = (MvxFrameControl)base.GetBindableView(convertView, viewModel.ViewModel, parent,
                                2131493201);
                        }
                        else if (viewModel.ViewModel is SettingsSwitchItemViewModel)
                        {
                            view = (MvxFrameControl)base.GetBindableView(convertView, viewModel.ViewModel, parent,
                                2131493203);
                        }
                        else
                        {
                            view = (MvxFrameControl)base.GetBindableView(convertView, viewModel, parent,
                                2131492983);
                            // Fallback rows get full width and a fixed height of 16dp converted to
                            // pixels, replacing any layout params from the template.
                            view.LayoutParameters =
                                new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                                    MeasurementConverter.ConvertDpToPixels(Context, 16f));
                            return view;
                        }
                    }
                    else
                    {
                        view = (MvxFrameControl)base.GetBindableView(convertView, viewModel, parent,
                            2131492912);
                    }

                    return view;
                }
                else
                {
                    // Items that are not FlatListCellViewModel reuse the fallback template but
                    // keep the template's own layout params, since the 16dp height is set only in
                    // the branch above.
                    return base.GetBindableView(convertView, dataContext, parent, 2131492983);
                }
            }
        }
    }
}
