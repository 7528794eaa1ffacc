/*
 * Shows the billing and shipping section of checkout as a list and opens pickers for the carrier,
 * the ship service and the pick-up date. Once the view model is attached, the deferred binding
 * block fills a private adapter from the view model's Sections, then sums the item heights through
 * the base class. The view model raises picker requests by setting write-only boolean properties
 * to true. The dialogs write the user's choice straight back into that same view model. A tap on a
 * row runs the row's action command when its data is a DefaultActionCellViewModel, either directly
 * or wrapped in a FlatListCellViewModel.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Checkout;
using Jalnotec.Commerce.Core.ViewModels.Checkout.BillingAndShipping;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Jalnotec.Commerce.Droid.Fragments.Checkout
{
    public class CheckoutBillingShippingFrameControl : CheckoutSectionBaseFrameControl, AdapterView.IOnItemClickListener
    {
        /// <summary>
        /// Holds the latest bound upper limit for the pick-up date picker. It stays null until the
        /// binding pushes a value, and while null the picker has no maximum.
        /// </summary>
        private DateTime? maximumDeliveryDate;

        public CheckoutBillingShippingFrameControl(Context context, IAttributeSet attrs) 
            : base(context, attrs)
        {
            this.Initialize();
        }

        public CheckoutBillingShippingFrameControl(int templateId, Context context, IAttributeSet attrs) 
            : base(templateId, context, attrs)
        {
            this.Initialize();
        }

        public CheckoutBillingShippingFrameControl(IntPtr javaReference, JniHandleOwnership transfer) 
            : base(javaReference, transfer)
        {
            this.Initialize();
        }

        private void Initialize()
        {
            // Runs only after a DataContext exists, because each binding below targets a
            // CheckoutSectionBillingShippingViewModel.
            this.DelayBind(() =>
            {
                var listView = (MvvmCross.Platforms.Android.Binding.Views.MvxListView)this.FindViewById(Resource.Id.list_view_billing_shipping);
                var adapter = new BillingShippingAdapter(Activity, this, listView, (IMvxAndroidBindingContext)this.BindingContext);
                listView.Adapter = adapter;
                listView.OnItemClickListener = this;

                var bindingSet = this.CreateBindingSet<CheckoutBillingShippingFrameControl, CheckoutSectionBillingShippingViewModel>();
                // Sections reach the adapter through the converter registered as "ListViewGroup",
                // so ItemsSource holds whatever that converter returns rather than the raw
                // sections.
                bindingSet.Bind(adapter).For(o => o.ItemsSource).To(vm => vm.Sections).WithConversion("ListViewGroup");
                bindingSet.Bind(this).For(nameof(ShouldPresentCarrierOptions)).To(vm => vm.ShouldPresentCarrierOptions);
                bindingSet.Bind(this).For(nameof(ShouldPresentMethodOptions)).To(vm => vm.ShouldPresentMethodOptions);
                bindingSet.Bind(this).For(nameof(ShouldClearFocus)).To(vm => vm.ShouldClearFocus);
                bindingSet.Bind(this).For(nameof(ShouldPresentPickUpDateOptions)).To(vm => vm.ShouldPresentPickUpDateOptions);
                bindingSet.Bind(this).For(nameof(MaximumDeliveryDate)).To(vm => vm.MaximumDeliveryDate);
                bindingSet.Apply();

                var viewModel = this.DataContext as CheckoutSectionBillingShippingViewModel;
                // The count is read after Apply so that ItemsSource already holds the converted
                // sections. The height pass in the base class then measures exactly that many
                // rows.
                var count = adapter.ItemsSource.Count();
                this.CalculateContentHeight(listView, count);
            });
        }

        public bool ShouldPresentCarrierOptions
        {
            // Acts only on true, so a binding update to false does nothing. The view model must
            // set the flag to true each time it wants the dialog.
            set
            {
                if (value)
                {
                    var viewModel = this.DataContext as CheckoutSectionBillingShippingViewModel;
                    // If SelectedCarrier is not in the list, IndexOf returns -1, and the dialog
                    // then opens with no row checked.
                    var currentIndex = viewModel.Carriers.IndexOf(viewModel.SelectedCarrier);
                    var options = viewModel.Carriers.Select(o => o.Description).ToArray();
                    this.ShowShippingOptions("Select Carrier",
                        options,
                        currentIndex,
                        index =>
                    {
                        // An index of -1 reaches here when the user presses OK without picking a
                        // row. The range check leaves SelectedCarrier unchanged in that case.
                        if (index >= 0 && index < viewModel.Carriers.Count)
                        {
                            viewModel.SelectedCarrier = viewModel.Carriers[index];
                        }
                    });
                }
            }
        }

        public bool ShouldPresentMethodOptions
        {
            set
            {
                if (value)
                {
                    var viewModel = this.DataContext as CheckoutSectionBillingShippingViewModel;
                    var currentIndex = viewModel.ShipVias.IndexOf(viewModel.SelectedShipVia);
                    var options = viewModel.ShipVias.Select(o => o.Description).ToArray();
                    this.ShowShippingOptions("Select Service",
                        options,
                        currentIndex,
                        index =>
                    {
                        // Unlike the carrier picker, an out-of-range index does not keep the old
                        // value. For example, -1 (OK pressed with no row checked) sets the first
                        // ship via, or null if the list is empty.
                        if (viewModel.ShipVias.Count <= index || index < 0)
                        {
                            viewModel.SelectedShipVia = viewModel.ShipVias.FirstOrDefault();
                        }
                        else
                        {
                            viewModel.SelectedShipVia = viewModel.ShipVias[index];
                        }                        
                    });
                }
            }
        }

        /// <summary>
        /// Write-only, so it can serve as a binding target. The value is read only when the date
        /// picker opens.
        /// </summary>
        public DateTime? MaximumDeliveryDate
        {
            set => this.maximumDeliveryDate = value;
        }

        /// <summary>
        /// Builds a single-choice dialog whose OK button reports the last tapped row to the
        /// completion. Cancel closes the dialog without calling the completion, so nothing changes.
        /// </summary>
        private void ShowShippingOptions(string title, string[] options, int selectedOptionIndex, Action<int> completion)
        {
            var dialogBuilder = new Android.App.AlertDialog.Builder(this.Activity, Jalnotec.Commerce.Droid.Resource.Style.DialogCustomTheme);
            dialogBuilder.SetTitle(title);
            dialogBuilder.SetSingleChoiceItems(options, selectedOptionIndex, (sender, e) =>
            {
                // Tapping a row only overwrites the captured parameter. The choice takes effect on
                // OK, so a tap followed by Cancel is discarded.
                selectedOptionIndex = e.Which;
            });
            dialogBuilder.SetNegativeButton("Cancel", (sender, eventArgs) =>
            {
            });
            dialogBuilder.SetPositiveButton("OK", (sender, eventArgs) =>
            {
                completion?.Invoke(selectedOptionIndex);
            });

            var dialog = dialogBuilder.Create();
            dialog.Show();
            // The colours are applied after Show, so they act on the dialog once it is on screen.
            this.SetDialogColors(dialog);
        }

        public bool ShouldPresentPickUpDateOptions
        {
            set
            {
                if (value)
                {
                    var viewModel = this.DataContext as CheckoutSectionBillingShippingViewModel;

                    // Defaults to today when the view model has no date. Otherwise the stored
                    // DateTimeOffset is turned into local time.
                    DateTime requestDate = DateTime.Now;
                    if (viewModel.RequestDate.HasValue)
                        requestDate = viewModel.RequestDate.Value.LocalDateTime;

                    // Android date pickers count months from zero, hence Month - 1. For example, a
                    // request date in March (Month 3) opens the picker at month index 2.
                    var dialog = new Android.App.DatePickerDialog(this.Activity, Jalnotec.Commerce.Droid.Resource.Style.DatePickerCustomTheme, (sender, e) =>
                    {
                        // The picked date is marked as local time before it is stored, matching
                        // the local date used to open the picker.
                        var specified = DateTime.SpecifyKind(e.Date, DateTimeKind.Local);
                        viewModel.RequestDate = specified;
                    }, requestDate.Year, requestDate.Month - 1, requestDate.Day);

                    // Days before the present moment cannot be picked.
                    dialog.DatePicker.MinDate = Java.Lang.JavaSystem.CurrentTimeMillis();

                    if (this.maximumDeliveryDate.HasValue)
                    {
                        // A DateTime whose Kind is not Utc is read as local time here. That
                        // instant in Unix milliseconds becomes the last selectable day.
                        dialog.DatePicker.MaxDate = new DateTimeOffset(this.maximumDeliveryDate.Value).ToUnixTimeMilliseconds();
                    }
                    dialog.Show();
                }
            }
        }

        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            // Only frame-control rows are handled. Taps on other row views are ignored.
            if (view is MvvmCross.Platforms.Android.Binding.Views.MvxFrameControl frameControl)
            {
                var viewModel = frameControl.DataContext;
                if (viewModel != null)
                {
                    if (!(viewModel is DefaultActionCellViewModel))
                    {
                        // A row whose data is not a DefaultActionCellViewModel is unwrapped from a
                        // FlatListCellViewModel. Any other type gives null here, and the tap then
                        // does nothing.
                        viewModel = (frameControl.DataContext as FlatListCellViewModel)?.ViewModel as DefaultActionCellViewModel;
                    }
                }
                if (viewModel != null)
                {
                    ((DefaultActionCellViewModel)viewModel).ActionLink?.Execute(viewModel);
                }
            }
        }

        private class BillingShippingAdapter : MvvmCross.Platforms.Android.Binding.Views.MvxAdapter
        {
            private MvvmCross.Platforms.Android.Binding.Views.MvxListView listView;
            private CheckoutBillingShippingFrameControl fragment;

            public BillingShippingAdapter(Context context, CheckoutBillingShippingFrameControl fragment, MvvmCross.Platforms.Android.Binding.Views.MvxListView listView, IMvxAndroidBindingContext bindingContext)
                : base(context, bindingContext)
            {
                this.fragment = fragment;
                this.listView = listView;
            }

            /// <summary>
            /// Picks the row layout from the item's data. Wrapped items with a group title get the
            /// group-header layout, and items without one get a layout chosen by the wrapped view
            /// model's type. Items that are not wrapped at all get the checkbox layout.
            /// </summary>
            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                if (dataContext is FlatListCellViewModel viewModel)
                {
                    MvvmCross.Platforms.Android.Binding.Views.MvxFrameControl frameView = null;

                    if (string.IsNullOrEmpty(viewModel.GroupTitle))
                    {
                        // Pick-up locations are the only case bound to the wrapped view model
                        // itself. The other layouts bind the FlatListCellViewModel wrapper.
                        if (viewModel.ViewModel is PickUpLocationViewModel)
                        {
                            frameView = (MvvmCross.Platforms.Android.Binding.Views.MvxFrameControl)base.GetBindableView(convertView, viewModel.ViewModel, parent, Jalnotec.Commerce.Droid.Resource.Layout.module_pick_list__shipping_option);
                            frameView.DataContext = viewModel.ViewModel;
                        }
                        else if (viewModel.ViewModel is OptionalAddressViewModel)
                        {
                            frameView = (MvvmCross.Platforms.Android.Binding.Views.MvxFrameControl)base.GetBindableView(convertView, viewModel, parent, Jalnotec.Commerce.Droid.Resource.Layout.module_edit_list__selected_address);
                            frameView.DataContext = viewModel;
                        }
                        else if (viewModel.ViewModel is DefaultSubtitleCellViewModel)
                        {
                            frameView = (MvvmCross.Platforms.Android.Binding.Views.MvxFrameControl)base.GetBindableView(convertView, viewModel, parent, Jalnotec.Commerce.Droid.Resource.Layout.module_default_call_action_list);
                            frameView.DataContext = viewModel;
                        }
                        else if (viewModel.ViewModel is SimpleTextCellViewModel)
                        {
                            frameView = (MvvmCross.Platforms.Android.Binding.Views.MvxFrameControl)base.GetBindableView(convertView, viewModel, parent, Jalnotec.Commerce.Droid.Resource.Layout.module_simple_text_list);
                            frameView.DataContext = viewModel;
                        }

                        // This runs after the layout is chosen, so any wrapped BaseCellViewModel
                        // gets its TestLabel as the row's content description, whatever its
                        // layout.
                        if (viewModel.ViewModel is BaseCellViewModel baseCellViewModel)
                        {
                            frameView.ContentDescription = baseCellViewModel.TestLabel;
                        }
                    }
                    else
                    {
                        frameView = (MvvmCross.Platforms.Android.Binding.Views.MvxFrameControl)base.GetBindableView(convertView, viewModel, parent, Jalnotec.Commerce.Droid.Resource.Layout.module_group_header_edit_list);
                        frameView.DataContext = viewModel;
                    }

                    return frameView;
                }

                return base.GetBindableView(convertView, dataContext, parent, Jalnotec.Commerce.Droid.Resource.Layout.module_checkbox_list_item);
            }
        }
    }
}
