/*
 * Shows the confirmation step of a quote request inside the container of the QuoteRequestViewModel
 * host. It sets up the toolbar and list in the same way as the details screens, but it builds the
 * adapter without a message-click handler. The adapter renders header, footer-button, and
 * quote-line rows and hands any other type to the base builder. The footer-button view is inflated
 * once and kept in a field, and later footer requests get that same instance for as long as it
 * still has a DataContext.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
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
    [MvxFragmentPresentation(typeof(QuoteRequestViewModel), Resource.Id.quote_request_fragment_container, false, popBackStackImmediateFlag: MvxPopBackStack.Inclusive)]
    [Register("QuoteRequestConfirmationFragment")]
    public class QuoteRequestConfirmationFragment : BaseFragment<QuoteRequestConfirmationViewModel>
    {
        /// <summary>
        /// Created in SetupCartLineListView, but only when the list view is found.
        /// </summary>
        private QuoteDetailsAdapter quoteDetailsAdapter;

        protected override ImageButton OverflowMenuButton => View?.FindViewById<ImageButton>(Resource.Id.overflowMenuButton);

        protected override int FragmentId => Resource.Layout.fragment_quote_request_confirmation;
        protected override bool HasBackButton => true;

        public override void OnViewCreated(View view, Bundle savedInstanceState) {
            base.OnViewCreated(view, savedInstanceState);
            SetupToolbar();
            SetupCartLineListView();
        }

        public override void OnResume() {
            base.OnResume();
            // Paired with the removal in OnStop, so the listener is registered once per
            // resume/stop cycle.
            AddGlobalLayoutListenerToRootView();
        }

        public override void OnStop() {
            // The keyboard is dismissed and the listener removed before the base class stops the
            // fragment.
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
            
            // The toolbar title follows the view model's Title property once the set is applied.
            var bindingSet = this.CreateBindingSet<QuoteRequestConfirmationFragment, QuoteRequestConfirmationViewModel>();
            bindingSet.Bind(toolbar)
                .For("TitleText").To(vm => vm.Title);
            bindingSet.Apply();
        }

        protected void SetupCartLineListView() {
            var listView = View?.FindViewById<MvxListView>(Resource.Id.listViewCartLines);
            if (listView != null) {
                // A null handler is passed, so this fragment supplies nothing for message-row
                // taps.
                quoteDetailsAdapter = new QuoteDetailsAdapter(Activity, (IMvxAndroidBindingContext)BindingContext, null);

                listView.Adapter = quoteDetailsAdapter;

                var bindingSet = this.CreateBindingSet<QuoteRequestConfirmationFragment, QuoteRequestConfirmationViewModel>();
                // The adapter receives DataSource after the "ListViewGroup" converter, one
                // FlatListCellViewModel per row.
                bindingSet.Bind(quoteDetailsAdapter).For(o => o.ItemsSource).To(vm => vm.DataSource).WithConversion("ListViewGroup");
                bindingSet.Apply();
            }
        }

        private class QuoteDetailsAdapter : BaseQuoteDetailsAdapter {
            /// <summary>
            /// Holds the footer-button row between calls to GetQuoteDetailsBindableView, so the
            /// same view object is returned for every footer request.
            /// </summary>
            private MvxFrameControl footerButtonsView;

            public QuoteDetailsAdapter(Context context, IMvxAndroidBindingContext bindingContext, EventHandler<QuoteDetailsMessageViewModel> eventHandler)
                : base(context, bindingContext, eventHandler) {
            }
            public override MvxFrameControl GetQuoteDetailsBindableView(View convertView, ViewGroup parent, FlatListCellViewModel item) {
                MvxFrameControl view;

                if (item.ViewModel is QuoteRequestConfirmationHeaderViewModel) {
                    // The header is the only row built here that passes convertView on, so a
                    // recycled view may be reused for it.
                    view = (MvxFrameControl)GetCustomBindableView(convertView, item.ViewModel, parent, Resource.Layout.listitem_quote_detail_confirmation_header);
                    view.DataContext = item.ViewModel;
                }
                else if (item.ViewModel is QuoteRequestConfirmationFooterViewModel) {
                    // The footer view is rebuilt only when none is cached or the cached one has
                    // lost its DataContext. For example, the first call inflates it and the second
                    // returns the same object. A later footer item with a different view model
                    // still receives the cached view bound to the first one.
                    if (footerButtonsView == null || footerButtonsView.DataContext == null) {
                        footerButtonsView = (MvxFrameControl)GetCustomBindableView(null, item.ViewModel, parent, Resource.Layout.listitem_quote_detail_confirmation_footer_buttons);
                        footerButtonsView.DataContext = item.ViewModel;
                    }

                    view = footerButtonsView;
                }
                else if (item.ViewModel is QuoteLineViewModel quoteLineViewModel) {
                    // Quote lines are inflated fresh with the label layout and bound to their own
                    // view model.
                    view = (MvxFrameControl)GetCustomBindableView(null, quoteLineViewModel, parent, Resource.Layout.listitem_quote_detail_line_labels);
                    view.DataContext = quoteLineViewModel;
                    var itemMenuButton = view.FindViewById<SvgImageButton>(Resource.Id.cartLineOverflowMenuButton);
                    var itemSet = view.CreateBindingSet<MvxFrameControl, QuoteLineViewModel>();
                    // A tap runs QuoteLineAction with the button as the parameter. Visibility
                    // follows ShowItemMenuButton through the "Visibility" converter.
                    itemSet.Bind(itemMenuButton).For("Click").To(vm => vm.QuoteLineAction).CommandParameter(itemMenuButton);
                    itemSet.Bind(itemMenuButton).For("Visibility").To(o => o.ShowItemMenuButton).WithConversion("Visibility");
                    itemSet.Apply();
                }
                else {
                    // Any other row type is built by the base adapter, which gets the recycled
                    // view.
                    view = base.GetQuoteDetailsBindableView(convertView, parent, item);
                }

                return view;
            }
        }
    }
}
