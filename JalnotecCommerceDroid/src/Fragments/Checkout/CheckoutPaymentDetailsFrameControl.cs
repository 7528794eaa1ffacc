/*
 * Shows the checkout payment-details section as a list whose row layouts are chosen by cell
 * view-model type, and sizes that list from its row count. Binding waits until a data context
 * exists. A private adapter is then attached and bound to the view model's sections through the
 * ListViewGroup converter, and three view-model flags are bound to setter-only properties on the
 * control. Setting ShouldReload schedules a height recalculation, and setting
 * ShouldPresentPaymentMethods to true opens a single-choice dialog that writes the chosen method
 * back to the view model.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Checkout.PaymentDetails;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Droid.Utilities;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;

namespace Jalnotec.Commerce.Droid.Fragments.Checkout
{
    public class CheckoutPaymentDetailsFrameControl : CheckoutSectionBaseFrameControl
    {
        /// <summary>
        /// Inside the class this name reads the event's current delegate, so binding copies onto
        /// the adapter only the handlers added before it runs.
        /// </summary>
        public event EventHandler OnDataSourceUpdate;

        public CheckoutPaymentDetailsFrameControl(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            // Every constructor ends in Initialize, so the deferred binding is registered
            // whichever constructor creates the view.
            Initialize();
        }

        public CheckoutPaymentDetailsFrameControl(int templateId, Context context, IAttributeSet attrs)
            : base(templateId, context, attrs)
        {
            Initialize();
        }

        public CheckoutPaymentDetailsFrameControl(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Initialize();
        }

        private void Initialize()
        {
            // DelayBind holds this block until a data context is set, so the list view, adapter
            // and bindings are built once the view model can be read.
            this.DelayBind(() =>
            {
                var listView = (MvxListView)this.FindViewById(Resource.Id.listView);
                var paymentDetailsAdapter = new PaymentDetailsAdapter(Activity, this, listView, (IMvxAndroidBindingContext)this.BindingContext);
                paymentDetailsAdapter.OnDataSourceUpdate += OnDataSourceUpdate;
                listView.Adapter = paymentDetailsAdapter;

                var set = this.CreateBindingSet<CheckoutPaymentDetailsFrameControl, CheckoutSectionPaymentDetailsViewModel>();

                // Rows are Sections flattened by the ListViewGroup converter. The adapter expects
                // each row to be a FlatListCellViewModel and renders anything else as a spacer.
                set.Bind(paymentDetailsAdapter).For(o => o.ItemsSource)
                   .To(vm => vm.Sections)
                   .WithConversion("ListViewGroup", null);

                // The targets are the setter-only properties below. MvvmCross pushes each
                // view-model change into them, and that is what opens the dialog or schedules the
                // resize.
                set.Bind(this).For(nameof(ShouldPresentPaymentMethods))
                   .To(vm => vm.ShouldPresentPaymentMethods);

                set.Bind(this).For(nameof(ShouldClearFocus))
                    .To(vm => vm.ShouldClearFocus);

                set.Bind(this).For(nameof(ShouldReload))
                    .To(vm => vm.ShouldReload);

                set.Apply();

                // Resize listview to account for fixed height items
                var viewModel = this.DataContext as CheckoutSectionPaymentDetailsViewModel;

                // This runs after Apply, so ItemsSource already holds the converted rows that
                // Count() enumerates before the list is sized.
                CalculateContentHeight(listView, paymentDetailsAdapter.ItemsSource.Count());
            });
        }

        /// <summary>
        /// The bound value is never read. Every change, null included, makes PostDelayed run
        /// UpdateHeight 500 ms later on the view's queue.
        /// </summary>
        public string ShouldReload
        {
            set =>
                PostDelayed(() =>
                {
                    UpdateHeight();
                }, 500);
        }

        public override void UpdateHeight()
        {
            // Resize listview to account for fixed height items
            var listView = (MvxListView)FindViewById(Resource.Id.listView);
            var viewModel = this.DataContext as CheckoutSectionPaymentDetailsViewModel;

            // No resize happens when there is no view model or no sections yet, such as a reload
            // signal that arrives before the data context is set.
            if (viewModel?.Sections != null)
            {
                var paymentDetailsAdapterFromListView = (PaymentDetailsAdapter)listView.Adapter;
                CalculateContentHeight(listView, paymentDetailsAdapterFromListView.ItemsSource.Count());
            }
        }

        protected override void OnDetachedFromWindow()
        {
            // This assumes binding already ran and placed a PaymentDetailsAdapter on the list. The
            // copied handlers are unhooked before the base detach.
            var listView = (MvxListView)this.FindViewById(Resource.Id.listView);
            var paymentDetailsAdapter = (PaymentDetailsAdapter)listView.Adapter;
            paymentDetailsAdapter.OnDataSourceUpdate -= OnDataSourceUpdate;
            base.OnDetachedFromWindow();
        }

        public bool ShouldPresentPaymentMethods
        {
            set
            {
                // Only true opens the dialog. False does nothing.
                if (value == false)
                    return;
                var viewModel = this.DataContext as CheckoutSectionPaymentDetailsViewModel;
                // IndexOf gives -1 when the selected method is not in the list, so the dialog
                // opens with no row checked.
                var indexOfSelectedPaymentMethod = viewModel.PaymentMethods.IndexOf(viewModel.SelectedPaymentMethod);
                // Each option shows the method's Description, or its Name when the description is
                // null, empty or whitespace. For example, descriptions "" and "Card" show the
                // first method's name and then "Card".
                var paymentMethodDescriptions =
                    viewModel.PaymentMethods.Select(o => string.IsNullOrWhiteSpace(o.Description) ? o.Name : o.Description).ToArray();

                ShowPaymentMethodOptions(LocalizationConstants.Keyword.SelectPaymentMethod.Localized(),
                    paymentMethodDescriptions,
                    indexOfSelectedPaymentMethod,
                    index => { if (index >= 0) viewModel.SelectedPaymentMethod = viewModel.PaymentMethods[index]; });
            }
        }

        /// <summary>
        /// Both delegates capture selectedOptionIndex. Each tap overwrites it and only the positive
        /// button passes it on, so Cancel or dismissal changes nothing.
        /// </summary>
        private void ShowPaymentMethodOptions(string title, string[] options, int selectedOptionIndex, Action<int> completion)
        {
            var promoAlert = new AlertDialog.Builder(Activity, Resource.Style.AlertDialogTheme);

            promoAlert.SetTitle(title)
                .SetSingleChoiceItems(options, selectedOptionIndex, delegate(object sender, DialogClickEventArgs args)
                {
                    selectedOptionIndex = args.Which;
                })
                .SetNegativeButton(LocalizationConstants.Keyword.Cancel.Localized(), delegate { })
                .SetPositiveButton(LocalizationConstants.Keyword.OK.Localized(), delegate
                {
                    completion?.Invoke(selectedOptionIndex);
                });

            var dialog = promoAlert.Create();
            dialog.Show();

            //Change dialog text colors to match
            SetDialogColors(dialog);
        }

        /// <summary>
        /// Maps each flattened row to a layout by the type of its inner view model, and gives some
        /// rows fixed heights. It also listens to touches on the whole list in order to hide the
        /// keyboard.
        /// </summary>
        private class PaymentDetailsAdapter : MvxAdapter, View.IOnTouchListener
        {
            public event EventHandler OnDataSourceUpdate;

            private MvxListView listView;
            private CheckoutPaymentDetailsFrameControl frameControlHolder;

            TokenExWebViewItem webViewItem;

            public PaymentDetailsAdapter(Context context, CheckoutPaymentDetailsFrameControl frameControlHolder, MvxListView listView, IMvxAndroidBindingContext bindingContext): base(context, bindingContext)
            {
                this.frameControlHolder = frameControlHolder;
                this.listView = listView;
                // The adapter registers itself as the list's touch listener, so OnTouch receives
                // every touch on the list.
                listView.SetOnTouchListener(this);
            }

            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                if (dataContext is FlatListCellViewModel flatListCellViewModel)
                {
                    MvxFrameControl frameControl;

                    if (string.IsNullOrEmpty(flatListCellViewModel.GroupTitle))
                    {
                        if (flatListCellViewModel.ViewModel is DefaultTextCellViewModel)
                        {
                            frameControl = (MvxFrameControl) base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.item_list_divider);
                        }
                        else if (flatListCellViewModel.ViewModel is DefaultSubtitleCellViewModel)
                        {
                            frameControl = (MvxFrameControl) base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.item_list_subtitle);                            
                            // Subtitle rows are full width with a fixed height of 52 dp converted
                            // to pixels.
                            frameControl.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, MeasurementConverter.ConvertDpToPixels(this.Context, 52));
                        }
                        else if (flatListCellViewModel.ViewModel is ThreeLinesCellViewModel)
                        {
                            frameControl = (MvxFrameControl) base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.item_list_three_lines);
                        }
                        else if (flatListCellViewModel.ViewModel is TokenExCellViewModel trxCellViewModel)
                        {
                            // A null convertView forces a new TokenEx view on every call instead
                            // of reusing a recycled row. The view is kept in webViewItem.
                            webViewItem = (TokenExWebViewItem)base.GetBindableView(null, flatListCellViewModel, parent, Resource.Layout.item_token_ex_web_view);
                            webViewItem.DataContext = flatListCellViewModel;
                            
                            if (webViewItem.LayoutParameters != null)
                            {
                                // Heights are set in raw pixels with no dp conversion: 280 in Cvv
                                // mode and 140 in any other mode. The early return skips the test
                                // label and DataContext steps below.
                                if (trxCellViewModel.Mode != TokenExViewMode.Cvv)
                                    webViewItem.LayoutParameters.Height = 140;
                                else
                                    webViewItem.LayoutParameters.Height = 280;
                            }

                            return webViewItem;
                        }
                        else if (flatListCellViewModel.ViewModel is DefaultSwitchCellViewModel)
                        {
                            frameControl = (MvxFrameControl) base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.item_list_divider_switch);
                            // Switch rows are full width with a fixed height of 86 dp.
                            frameControl.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, MeasurementConverter.ConvertDpToPixels(this.Context, 86));
                        }
                        else if (flatListCellViewModel.ViewModel is CellGroupViewModel viewModel)
                        {
                            // Group rows are first bound to the inner view model. The DataContext
                            // assignment further down then replaces it with the flat wrapper.
                            frameControl = (MvxFrameControl) base.GetBindableView(convertView, viewModel, parent, Resource.Layout.item_list_divider_group);
                        }
                        else
                        {
                            // Any other cell type becomes a 16 dp spacer and returns early,
                            // without a test label or a DataContext reassignment.
                            frameControl = (MvxFrameControl) base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.item_list_divider_space);
                            frameControl.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, MeasurementConverter.ConvertDpToPixels(this.Context, 16));
                            return frameControl;
                        }

                        // Cells that do not derive from BaseCellViewModel get a null content
                        // description.
                        frameControl.ContentDescription = (flatListCellViewModel.ViewModel as BaseCellViewModel)?.TestLabel;
                    }
                    else
                    {
                        // Rows that carry a group title are drawn as spacers at the layout's own
                        // size.
                        return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.item_list_divider_space);
                    }

                    frameControl.DataContext = flatListCellViewModel;
                    return frameControl;
                }

                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.item_list_divider_space);
            }

            public bool OnTouch(View v, MotionEvent e)
            {
                frameControlHolder.DismissKeyboard();
                // Returning true consumes the touch, so after the keyboard is dismissed the list
                // view's own touch handling never receives the event.
                return true;
            }
        }

    }
}
