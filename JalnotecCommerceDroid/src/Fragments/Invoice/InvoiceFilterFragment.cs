/*
 * Shows invoice filter options as a list with apply and cancel buttons tinted in the primary
 * color. Tapping a row runs its action link when the row is a DefaultActionCellViewModel. Two
 * write-only properties are bound to the view model's date-picker flags: pushing true opens a
 * DatePickerDialog seeded from the current request date or today, and the chosen date is written
 * back as a local DateTime. Pushing false does nothing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Invoice;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Droid.Fragments.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Jalnotec.Commerce.Droid.Fragments.Invoice
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, addToBackStack: false)]
    [Register("InvoiceFilterFragment")]
    public class InvoiceFilterFragment : BaseFragment<InvoiceFilterViewModel>, AdapterView.IOnItemClickListener
    {
        protected override int FragmentId => Resource.Layout.fragment_invoice_filter;

        protected override bool HasBackButton => true;

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // The list must be an MvxListView with the filterList id.
            var listView = view.FindViewById<MvvmCross.Platforms.Android.Binding.Views.MvxListView>(Resource.Id.filterList);
            var adapter = new InvoiceFilterItemsAdapter(Context, (IMvxAndroidBindingContext)BindingContext);
            listView.Adapter = adapter;
            // The fragment itself handles row taps through OnItemClick.
            listView.OnItemClickListener = this;

            var viewDates = view.FindViewById<Button>(Resource.Id.apply_button);
            var cancelBtn = view.FindViewById<Button>(Resource.Id.cancel_button);
            viewDates.SetTextColor(AppColors.PrimaryColor.ToNativeColor());
            cancelBtn.SetTextColor(AppColors.PrimaryColor.ToNativeColor());

            var bindingSet = this.CreateBindingSet<InvoiceFilterFragment, InvoiceFilterViewModel>();
            // The target properties are bound by name and have only setters; a dialog opens each
            // time the view model pushes true.
            bindingSet.Bind(this).For(nameof(ShouldPresentFromDateSelect)).To(vm => vm.ShouldPresentFromDatePickUpOptions);
            bindingSet.Bind(this).For(nameof(ShouldPresentToDateSelect)).To(vm => vm.ShouldPresentToDatePickUpOptions);
            bindingSet.Apply();
        }

        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            // Rows that are not MvxFrameControl views are ignored.
            if (!(view is MvxFrameControl clickedItemView))
            {
                return;
            }

            
            // Rows bound to any other view model give null here, and nothing runs.
            DefaultActionCellViewModel viewModel = clickedItemView.DataContext as DefaultActionCellViewModel;
            viewModel?.ActionLink?.Execute(viewModel);    
        }

        public bool ShouldPresentFromDateSelect
        {
            set
            {
                if (value)
                {
                    var viewModel = DataContext as InvoiceFilterViewModel;
                    // A set date is converted to local time. If no date is set, the picker starts
                    // at today.
                    var currentDate = viewModel.RequestFromDate?.LocalDateTime ?? DateTime.Now;
                    // The month is passed minus one because DatePickerDialog months are
                    // zero-based; March (3) becomes 2.
                    new DatePickerDialog(Activity, Resource.Style.JalnotecCommerceDroidDateTheme, (sender, e) =>
                    {
                        // SpecifyKind marks the picked date as local without shifting it, so
                        // picking 5 June stores 5 June 00:00 local.
                        var date = DateTime.SpecifyKind(e.Date, DateTimeKind.Local);
                        viewModel.RequestFromDate = date;
                    }, currentDate.Year, currentDate.Month - 1, currentDate.Day).Show();
                }
            }
        }

        public bool ShouldPresentToDateSelect
        {
            set
            {
                if (value)
                {
                    var viewModel = DataContext as InvoiceFilterViewModel;
                    // Same flow as the from-date picker, writing RequestToDate instead.
                    var currentDate = viewModel.RequestToDate?.LocalDateTime ?? DateTime.Now;
                    new DatePickerDialog(Activity, Resource.Style.JalnotecCommerceDroidDateTheme, (sender, e) =>
                    {
                        var date = DateTime.SpecifyKind(e.Date, DateTimeKind.Local);
                        viewModel.RequestToDate = date;
                    }, currentDate.Year, currentDate.Month - 1, currentDate.Day).Show();
                }
            }
        }

        /// <summary>
        /// Layout selection for the filter rows shown in filterList.
        /// </summary>
        private class InvoiceFilterItemsAdapter : MvxAdapter
        {
            public InvoiceFilterItemsAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
            }

            /// <summary>
            /// Every known row type gets its own layout, and all of them are bound to the inner
            /// view model afterwards; a flat cell with a group title gets the unknown-cell layout.
            /// </summary>
            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                if (dataContext is FlatListCellViewModel flatListCellViewModel)
                {
                    MvxFrameControl itemView = null;
                    if (string.IsNullOrEmpty(flatListCellViewModel.GroupTitle))
                    {
                        if (flatListCellViewModel.ViewModel is DefaultTextCellViewModel)
                        {
                            itemView = (MvxFrameControl)base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.cell_single_text_view);
                        }
                        else if (flatListCellViewModel.ViewModel is DefaultSwitchCellViewModel)
                        {
                            itemView = (MvxFrameControl)base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.cell_switch_view);

                            // The switch caption is recoloured on every bind, so recycled switch
                            // rows also get the dark gray text.
                            var textView = itemView?.FindViewById<TextView>(Resource.Id.switchCaption);
                            textView?.SetTextColor(AppColors.DarkGrayTextColor.ToNativeColor());
                        }
                        else if (flatListCellViewModel.ViewModel is OptionalAddressViewModel)
                        {
                            itemView = (MvxFrameControl)base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.cell_checkout_address);

                        }
                        else if (flatListCellViewModel.ViewModel is DefaultSubtitleCellViewModel)
                        {
                            itemView = (MvxFrameControl)base.GetBindableView(convertView, flatListCellViewModel, parent, Resource.Layout.cell_single_subtitle_view);
                        }
                        else if (flatListCellViewModel.ViewModel is CellGroupViewModel cellGroupViewModel)
                        {
                            // Inflated with the group view model, then rebound below like the
                            // other rows.
                            itemView = (MvxFrameControl)base.GetBindableView(convertView, cellGroupViewModel, parent, Resource.Layout.cell_group_header);
                        }
                        else
                        {
                            itemView = (MvxFrameControl)base.GetBindableView(convertView, flatListCellViewModel.ViewModel, parent, Resource.Layout.cell_unknown);
                        }
                    }
                    if (itemView != null)
                    {
                        itemView.DataContext = flatListCellViewModel.ViewModel;
                        return itemView;
                    }
                }

                // Also reached by items that are not flat cells at all.
                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.cell_unknown);
            }
        }

    }
}
