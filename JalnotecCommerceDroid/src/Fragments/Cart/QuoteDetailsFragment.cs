/*
 * Shows the details of a quote as a toolbar plus a list of rows. When the view is created, the
 * toolbar is styled and its title bound to the view model's Title, and then a list adapter is
 * created whose items come from the view model's DataSource through the "ListViewGroup" converter.
 * For each row, the adapter picks a layout from the type of that row's view model. Taps on message
 * rows come back through a handler that runs the view model's ViewMessageCommand. A global layout
 * listener is added on each resume and removed on each stop.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Quote;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Plugin.Color.Platforms.Android;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using System;
using AndroidX.RecyclerView.Widget;
using Android.Content;
using Android.Runtime;

namespace Jalnotec.Commerce.Droid.Fragments.Cart {
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false, popBackStackImmediateFlag: MvxPopBackStack.Inclusive)]
    [Register("QuoteDetailsFragment")]
    public class QuoteDetailsFragment : BaseFragment<QuoteDetailsViewModel>
    {
        /// <summary>
        /// Created in SetupCartLineListView, but only when the list view is found. Otherwise it
        /// stays null.
        /// </summary>
        private QuoteDetailsAdapter quoteDetailsAdapter;

        protected override ImageButton OverflowMenuButton => View?.FindViewById<ImageButton>(Resource.Id.overflowMenuButton);

        protected override int FragmentId => Resource.Layout.fragment_quote_details;
        protected override bool HasBackButton => true;

        public override void OnViewCreated(View view, Bundle savedInstanceState) {
            base.OnViewCreated(view, savedInstanceState);
            SetupToolbar();
            SetupCartLineListView();
        }

        public override void OnResume() {
            base.OnResume();
            // The listener is added on every resume and removed in OnStop, so each resume/stop
            // cycle registers it exactly once.
            AddGlobalLayoutListenerToRootView();
        }

        public override void OnStop() {
            // The keyboard is dismissed before the listener is removed and before the base class
            // stops the fragment.
            DismissKeyboard();
            RemoveGlobalLayoutListenerFromRootView();
            base.OnStop();
        }

        protected override void OnDataLoaded() {
            base.OnDataLoaded();
            RemoveKeyboardTouchViewIfNeeded();
        }

        private void SetupToolbar() {
            var toolbar = View?.FindViewById<DefaultToolbar>(Resource.Id.toolbar);
            if (toolbar != null) {
                toolbar.HasBackButton = HasBackButton;
                toolbar.HasListOptions = false;
                toolbar.PrimaryColor = AppColors.PrimaryColor.ToNativeColor();
                toolbar.SetBackgroundColor(Android.Graphics.Color.White);
                toolbar.SetTitleTextColor(AppColors.MediumGrayTextColor.ToNativeColor());
            }
            
            // The toolbar title follows the view model's Title property. Nothing takes effect
            // until Apply is called on the set.
            var bindingSet = this.CreateBindingSet<QuoteDetailsFragment, QuoteDetailsViewModel>();
            bindingSet.Bind(toolbar)
                .For("TitleText").To(vm => vm.Title);
            bindingSet.Apply();
        }

        protected void SetupCartLineListView() {
            var listView = View?.FindViewById<MvxListView>(Resource.Id.listViewCartLines);
            if (listView != null) {
                // The fragment's binding context is cast to the Android binding context type the
                // adapter needs. The click handler is passed in so message rows can report taps
                // back to this fragment.
                quoteDetailsAdapter = new QuoteDetailsAdapter(Activity, (IMvxAndroidBindingContext)BindingContext, QuoteMessageAdapterOnItemClickEvent);

                listView.Adapter = quoteDetailsAdapter;

                var bindingSet = this.CreateBindingSet<QuoteDetailsFragment, QuoteDetailsViewModel>();
                // ItemsSource receives DataSource after the "ListViewGroup" converter, and the row
                // builder below receives each item as a FlatListCellViewModel.
                bindingSet.Bind(quoteDetailsAdapter).For(o => o.ItemsSource).To(vm => vm.DataSource).WithConversion("ListViewGroup");
                bindingSet.Apply();
            }
        }

        private void QuoteMessageAdapterOnItemClickEvent(object sender, QuoteDetailsMessageViewModel e) {
            // The as-cast plus null-conditional calls mean a tap does nothing if the view model is
            // not a BaseQuoteDetailsViewModel or has no ViewMessageCommand.
            var viewModel = (ViewModel as BaseQuoteDetailsViewModel);
            viewModel?.ViewMessageCommand?.Execute(e);
        }

        private class QuoteDetailsAdapter : BaseQuoteDetailsAdapter {
            public QuoteDetailsAdapter(Context context, IMvxAndroidBindingContext bindingContext, EventHandler<QuoteDetailsMessageViewModel> eventHandler)
                : base(context, bindingContext, eventHandler) {
            }

            /// <summary>
            /// Footer and quote-line rows are built with a null convertView, so a fresh view is
            /// inflated for them each time. Every other row type goes to the base builder together
            /// with the recycled view.
            /// </summary>
            public override MvxFrameControl GetQuoteDetailsBindableView(View convertView, ViewGroup parent, FlatListCellViewModel item) {
                MvxFrameControl view;
                if (item.ViewModel is QuoteDetailsFooterViewModel) {
                    view = (MvxFrameControl)GetCustomBindableView(null, item.ViewModel, parent, Resource.Layout.listitem_quote_detail_footer);
                }
                else if (item.ViewModel is QuoteLineViewModel quoteLineViewModel) {
                    view = (MvxFrameControl)GetCustomBindableView(null, quoteLineViewModel, parent, Resource.Layout.listitem_quote_detail_line_labels);
                    // The line view model is set as DataContext so the item binding set below
                    // resolves QuoteLineAction and ShowItemMenuButton against this row.
                    view.DataContext = quoteLineViewModel;
                    var itemMenuButton = view.FindViewById<SvgImageButton>(Resource.Id.cartLineOverflowMenuButton);
                    var itemSet = view.CreateBindingSet<MvxFrameControl, QuoteLineViewModel>();
                    // A tap runs QuoteLineAction with the button itself as the command parameter.
                    // The button's visibility follows ShowItemMenuButton through the "Visibility"
                    // converter.
                    itemSet.Bind(itemMenuButton).For("Click").To(vm => vm.QuoteLineAction).CommandParameter(itemMenuButton);
                    itemSet.Bind(itemMenuButton).For("Visibility").To(o => o.ShowItemMenuButton).WithConversion("Visibility");
                    itemSet.Apply();
                }
                else {
                    view = base.GetQuoteDetailsBindableView(convertView, parent, item);
                }

                return view;
            }
        }
    }
}
