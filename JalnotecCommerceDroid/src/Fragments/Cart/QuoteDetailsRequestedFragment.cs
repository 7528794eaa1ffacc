/*
 * Shows a requested quote as a toolbar plus a list whose rows come from the view model's
 * DataSource through the "ListViewGroup" converter. Taps on message rows run ViewMessageCommand.
 * The fragment also binds the write-only ShouldPresentExpirationDateSelect property to the view
 * model's ShouldPresentExpirationDatePickUpOptions. When that value arrives as true, a date picker
 * opens, limited to dates from now up to QuoteExpireDays ahead, and the chosen day is written back
 * to ExpirationDate. The adapter picks a layout per row type and copies each cell's TestLabel into
 * the row's ContentDescription.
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
    [Register("QuoteDetailsRequestedFragment")]
    public class QuoteDetailsRequestedFragment : BaseFragment<QuoteDetailsRequestedViewModel>
    {
        /// <summary>
        /// Created in SetupListView, but only when the list view is found.
        /// </summary>
        private QuoteDetailsRequestedAdapter quoteDetailsAdapter;

        protected override ImageButton OverflowMenuButton => View?.FindViewById<ImageButton>(Resource.Id.overflowMenuButton);

        protected override int FragmentId => Resource.Layout.fragment_quote_details_requested;
        protected override bool HasBackButton => true;

        public override void OnViewCreated(View view, Bundle savedInstanceState) {
            base.OnViewCreated(view, savedInstanceState);
            SetupToolbar();
            SetupListView();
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
            var bindingSet = this.CreateBindingSet<QuoteDetailsRequestedFragment, QuoteDetailsRequestedViewModel>();
            bindingSet.Bind(toolbar)
                .For("TitleText").To(vm => vm.Title);
            bindingSet.Apply();
        }

        protected void SetupListView() {
            var listView = View?.FindViewById<MvxListView>(Resource.Id.listViewCartLines);
            if (listView != null) {
                // The handler passed here lets message rows report taps back to this fragment.
                quoteDetailsAdapter = new QuoteDetailsRequestedAdapter(Activity, (IMvxAndroidBindingContext)BindingContext, QuoteMessageAdapterOnItemClickEvent);

                listView.Adapter = quoteDetailsAdapter;

                var bindingSet = this.CreateBindingSet<QuoteDetailsRequestedFragment, QuoteDetailsRequestedViewModel>();
                bindingSet.Bind(quoteDetailsAdapter).For(o => o.ItemsSource).To(vm => vm.DataSource).WithConversion("ListViewGroup");
                // The property has only a setter. Each time the binding pushes true, a new date
                // picker dialog is shown; pushing false does nothing.
                bindingSet.Bind(this).For("ShouldPresentExpirationDateSelect").To(vm => vm.ShouldPresentExpirationDatePickUpOptions);
                bindingSet.Apply();
            }
        }

        private void QuoteMessageAdapterOnItemClickEvent(object sender, QuoteDetailsMessageViewModel e) {
            // The tap is ignored when the view model is not a BaseQuoteDetailsViewModel or its
            // ViewMessageCommand is null.
            var viewModel = (ViewModel as BaseQuoteDetailsViewModel);
            viewModel?.ViewMessageCommand?.Execute(e);
        }

        public bool ShouldPresentExpirationDateSelect {
            set {
                if (value) {
                    // The picker starts on the stored ExpirationDate converted to local time, or
                    // on the current moment when none is set.
                    var viewModel = (DataContext as QuoteDetailsRequestedViewModel);
                    var currentDateTime = viewModel.ExpirationDate != null ? viewModel.ExpirationDate.GetValueOrDefault().LocalDateTime : DateTime.Now;
                    // The month argument is zero-based, so the value is reduced by one. For
                    // example, a June date (month 6) is passed as 5.
                    var dialog = new DatePickerDialog(
                        Activity,
                        Resource.Style.AppTheme_DatePickerDialogTheme,
                        (sender, e) => {
                            // e.Date is marked Local so that assigning it to the
                            // DateTimeOffset-based ExpirationDate uses the device's offset.
                            var selectedDate = DateTime.SpecifyKind(e.Date, DateTimeKind.Local);
                            viewModel.ExpirationDate = selectedDate;
                        },
                        currentDateTime.Year,
                        currentDateTime.Month - 1,
                        currentDateTime.Day);

                    // The lower limit is the current instant in epoch milliseconds, so past days
                    // cannot be chosen while today still can.
                    dialog.DatePicker.MinDate = Java.Lang.JavaSystem.CurrentTimeMillis();
                    // When QuoteExpireDays is zero or negative, the picker gets no upper limit.
                    if (viewModel.QuoteExpireDays > 0) {
                        // The upper limit counts from today, not from the date the picker starts
                        // on; for example, today being 10 June plus 30 days gives 10 July.
                        var dateInFuture = DateTime.Now.AddDays(viewModel.QuoteExpireDays);
                        // The local DateTime becomes a DateTimeOffset carrying the device's offset
                        // and is then expressed as Unix milliseconds, the unit that MaxDate
                        // expects.
                        dialog.DatePicker.MaxDate = new DateTimeOffset(dateInFuture).ToUnixTimeMilliseconds();
                    }

                    // The dialog is not kept in a field. The date callback holds the view model
                    // captured above.
                    dialog.Show();
                }
            }
        }

        private class QuoteDetailsRequestedAdapter : BaseQuoteDetailsAdapter {
            public QuoteDetailsRequestedAdapter(Context context, IMvxAndroidBindingContext bindingContext, EventHandler<QuoteDetailsMessageViewModel> eventHandler)
                : base(context, bindingContext, eventHandler) {
            }

            public override MvxFrameControl GetQuoteDetailsBindableView(View convertView, ViewGroup parent, FlatListCellViewModel item) {
                MvxFrameControl view;
                if (item.ViewModel is QuoteDetailsFooterViewModel) {
                    // The footer is always inflated fresh and bound to its own view model.
                    view = (MvxFrameControl)GetCustomBindableView(null, item.ViewModel, parent, Resource.Layout.listitem_quote_detail_footer);
                    view.DataContext = item.ViewModel;
                }
                else if (item.ViewModel is QuoteLineViewModel) {
                    // Quote lines here use the listitem_quote_detail_line layout. Their menu
                    // button gets the same click and visibility bindings as on the details screen.
                    view = (MvxFrameControl)GetCustomBindableView(null, item.ViewModel, parent, Resource.Layout.listitem_quote_detail_line);
                    view.DataContext = item.ViewModel;
                    var itemMenuButton = view.FindViewById<SvgImageButton>(Resource.Id.cartLineOverflowMenuButton);
                    var itemSet = view.CreateBindingSet<MvxFrameControl, QuoteLineViewModel>();
                    // A tap runs QuoteLineAction with the button as the command parameter.
                    // Visibility follows ShowItemMenuButton through the "Visibility" converter.
                    itemSet.Bind(itemMenuButton).For("Click").To(vm => vm.QuoteLineAction).CommandParameter(itemMenuButton);
                    itemSet.Bind(itemMenuButton).For("Visibility").To(o => o.ShowItemMenuButton).WithConversion("Visibility");
                    itemSet.Apply();
                }
                else {
                    view = base.GetQuoteDetailsBindableView(convertView, parent, item);
                }

                // This check runs after every branch, including rows built by the base class, so
                // any row backed by a BaseCellViewModel gets its TestLabel as ContentDescription.
                if (item.ViewModel is BaseCellViewModel baseVm) {
                    view.ContentDescription = baseVm.TestLabel;
                }

                return view;
            }
        }
    }
}
