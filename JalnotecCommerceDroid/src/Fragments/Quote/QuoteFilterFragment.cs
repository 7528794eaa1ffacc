/*
 * Shows a full-screen quote filter as a list of option cells and turns view model flags into
 * native date picker dialogs. OnViewCreated sets up the list adapter, tints two buttons, and binds
 * four flags of QuoteFilterViewModel to setter-only properties. When a flag becomes true, its
 * setter opens a DatePickerDialog that starts on the matching stored date and writes the picked
 * day back as a UTC DateTime. Row taps reach OnItemClick, which runs an action cell's link. The
 * nested adapter picks a row layout by the type of the wrapped view model and then rebinds the row
 * to that inner view model, which is what OnItemClick later inspects.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Quote;
using Jalnotec.Commerce.Core.ViewModels.Selection;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Presenters;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Plugin.Color.Platforms.Android;
using System;

namespace Jalnotec.Commerce.Droid.Fragments.Quote
{
    /// <summary>
    /// The presenter is asked to place this fragment in the fullscreen container of the activity
    /// that hosts MainViewModel, with no back stack entry and with caching turned off.
    /// </summary>
    [FullscreenFragmentPresentation(FragmentContentId = Resource.Id.fullscreen, ActivityHostViewModelType = typeof(MainViewModel), AddToBackStack = false, IsCacheableFragment = false)]
    [Register(nameof(QuoteFilterFragment))]
    public class QuoteFilterFragment : BaseFragment<QuoteFilterViewModel>, AdapterView.IOnItemClickListener
    {
        /// <summary>
        /// A full-screen quote filter. Each date setting opens a calendar dialog when the view
        /// model raises its flag.
        /// </summary>
        protected override int FragmentId => Resource.Layout.quotefilter_fragment_view;
        protected override bool HasBackButton => true;

        /// <summary>
        /// All wiring happens here, once the layout exists, because each FindViewById below looks
        /// up ids in quotefilter_fragment_view. A missing id returns null, and the next member
        /// access on it throws.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            var listView = view.FindViewById<MvxListView>(Resource.Id.listViewFilterOptions);
            // The adapter shares the fragment's binding context, so rows inflate and bind in the
            // same context. The cast throws InvalidCastException if that context is of another
            // type.
            var adapter = new QuoteFilterItemsAdapter(this.Context, (IMvxAndroidBindingContext)this.BindingContext);
            listView.Adapter = adapter;
            // Row taps go to OnItemClick. Only action cells react to them.
            listView.OnItemClickListener = this;

            var cancelButton = view.FindViewById<Button>(Resource.Id.buttonRed);
            var saveButton = view.FindViewById<Button>(Resource.Id.buttonGreen);
            // Only the text colour of the two buttons is set in this method. No binding or click
            // handler for them is made here.
            cancelButton.SetTextColor(AppColors.PrimaryColor.ToNativeColor());
            saveButton.SetTextColor(AppColors.PrimaryColor.ToNativeColor());

            // The binding target is the fragment itself, so the public properties on this class
            // act as binding targets for the view model flags.
            var bindingSet = this.CreateBindingSet<QuoteFilterFragment, QuoteFilterViewModel>();
            // Each flag is bound to a setter-only property below. The setter opens a dialog on
            // true and ignores false.
            bindingSet.Bind(this).For(nameof(ShouldPresentFromDateSelect)).To(vm => vm.ShouldPresentFromDatePickUpOptions);
            bindingSet.Bind(this).For(nameof(ShouldPresentToDateSelect)).To(vm => vm.ShouldPresentToDatePickUpOptions);
            bindingSet.Bind(this).For(nameof(ShouldPresentExpireFromDateSelect)).To(vm => vm.ShouldPresentExpireFromDatePickUpOptions);
            bindingSet.Bind(this).For(nameof(ShouldPresentExpireToDateSelect)).To(vm => vm.ShouldPresentExpireToDatePickUpOptions);
            // No binding is active until Apply runs. Before that point, no flag can open a dialog.
            bindingSet.Apply();
        }


        /// <summary>
        /// Runs the action cell's link with the cell's own view model as the parameter. Other row
        /// types do nothing.
        /// </summary>
        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            // The check relies on the adapter setting each row's DataContext to the inner view
            // model. A row whose DataContext were still the FlatListCellViewModel wrapper would
            // never match here.
            if (view is MvxFrameControl control && control.DataContext is DefaultActionCellViewModel actionLinkViewModel)
            {
                // A null ActionLink is skipped. The command receives the tapped cell's own view
                // model, not the position or the id.
                actionLinkViewModel.ActionLink?.Execute(actionLinkViewModel);
            }
        }

        /// <summary>
        /// Opens the dialog each time true is set. The view model has to flip the flag back to
        /// false before it can open the dialog again.
        /// </summary>
        public bool ShouldPresentFromDateSelect
        {
            // The property has no getter, so values only flow from the view model into the
            // fragment. Nothing can read the flag back through the binding.
            set
            {
                if (value)
                {
                    // The as cast yields null if DataContext is not a QuoteFilterViewModel. The
                    // HasValue read on the next line would then throw NullReferenceException.
                    var viewModel = this.DataContext as QuoteFilterViewModel;
                    // The dialog starts on the stored date, read as its UTC calendar date, or on
                    // today when no date is set.
                    var date = viewModel.RequestFromDate.HasValue ? ((DateTimeOffset)viewModel.RequestFromDate).UtcDateTime : DateTime.Now;
                    // DatePickerDialog takes a zero-based month, so Month - 1 is passed below. The
                    // year and day pass through unchanged.
                    new DatePickerDialog(
                        base.Activity,
                        Resource.Style.AccessAccountDatePicker,
                        (sender, e) =>
                        {
                            // The picked calendar date is marked as UTC without shifting the time,
                            // so the stored day is the one the user chose.
                            var selectedDate = DateTime.SpecifyKind(e.Date, DateTimeKind.Utc);
                            // The lambda captures the view model that was current when the dialog
                            // opened and writes to it. Dismissing the dialog without picking a
                            // date does not run this callback, so the stored date stays as it was.
                            viewModel.RequestFromDate = selectedDate;
                        },
                        date.Year,
                        date.Month - 1,
                        date.Day).Show();
                }
            }
        }

        /// <summary>
        /// Works like ShouldPresentFromDateSelect, but for the request end date.
        /// </summary>
        public bool ShouldPresentToDateSelect
        {
            set
            {
                if (value)
                {
                    var viewModel = this.DataContext as QuoteFilterViewModel;
                    // The UTC conversion can move the start day. For example, a stored value of
                    // 00:30 at +02:00 becomes 22:30 UTC on the day before, so the dialog opens on
                    // that earlier day.
                    var date = viewModel.RequestToDate.HasValue ? ((DateTimeOffset)viewModel.RequestToDate).UtcDateTime : DateTime.Now;
                    new DatePickerDialog(
                        base.Activity,
                        Resource.Style.AccessAccountDatePicker,
                        (sender, e) =>
                        {
                            var selectedDate = DateTime.SpecifyKind(e.Date, DateTimeKind.Utc);
                            // SpecifyKind keeps the picked day unchanged. A picked day therefore
                            // becomes midnight UTC on that same day, even when the device clock
                            // runs at a non-zero offset.
                            viewModel.RequestToDate = selectedDate;
                        },
                        date.Year,
                        date.Month - 1,
                        date.Day).Show();
                }
            }
        }

        /// <summary>
        /// Works like ShouldPresentFromDateSelect, but for the expiry start date.
        /// </summary>
        public bool ShouldPresentExpireFromDateSelect
        {
            set
            {
                if (value)
                {
                    var viewModel = this.DataContext as QuoteFilterViewModel;
                    // When ExpireFromDate has no value, the dialog starts on today in local time.
                    // The From and To setters follow the same rule.
                    var date = viewModel.ExpireFromDate.HasValue ? ((DateTimeOffset)viewModel.ExpireFromDate).UtcDateTime : DateTime.Now;
                    new DatePickerDialog(
                        base.Activity,
                        Resource.Style.AccessAccountDatePicker,
                        (sender, e) =>
                        {
                            var selectedDate = DateTime.SpecifyKind(e.Date, DateTimeKind.Utc);
                            viewModel.ExpireFromDate = selectedDate;
                        },
                        date.Year,
                        date.Month - 1,
                        date.Day).Show();
                }
            }
        }

        /// <summary>
        /// Works like ShouldPresentFromDateSelect, but for the expiry end date.
        /// </summary>
        public bool ShouldPresentExpireToDateSelect
        {
            set
            {
                if (value)
                {
                    var viewModel = this.DataContext as QuoteFilterViewModel;
                    // The flags are independent of each other, so an expiry end date earlier than
                    // the expiry start date is not blocked here.
                    var date = viewModel.ExpireToDate.HasValue ? ((DateTimeOffset)viewModel.ExpireToDate).UtcDateTime : DateTime.Now;
                    new DatePickerDialog(
                        base.Activity,
                        Resource.Style.AccessAccountDatePicker,
                        (sender, e) =>
                        {
                            var selectedDate = DateTime.SpecifyKind(e.Date, DateTimeKind.Utc);
                            viewModel.ExpireToDate = selectedDate;
                        },
                        date.Year,
                        date.Month - 1,
                        date.Day).Show();
                }
            }
        }

        /// <summary>
        /// The layout for each row is chosen in code. The templateId the base class passes in is
        /// ignored and replaced with a fixed layout per case.
        /// </summary>
        private class QuoteFilterItemsAdapter : MvxAdapter
        {
            public QuoteFilterItemsAdapter(Context context, IMvxAndroidBindingContext bindingContext)
                : base(context, bindingContext)
            {
            }

            /// <summary>
            /// Most cells are inflated against the wrapper cell, while group and fallback cells use
            /// the inner view model. Every cell's data context is then set to the inner view model.
            /// </summary>
            protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
            {
                if (dataContext is FlatListCellViewModel cellViewModel)
                {
                    MvxFrameControl view = null;
                    // An empty or null GroupTitle marks a content row, and its layout depends on
                    // the inner view model's type. A titled row always gets the section header
                    // layout.
                    if (string.IsNullOrEmpty(cellViewModel.GroupTitle))
                    {
                        if (cellViewModel.ViewModel is DefaultTextCellViewModel)
                        {
                            view = (MvxFrameControl)base.GetBindableView(convertView, cellViewModel, parent, Resource.Layout.base_defaulttextcell_frame_cell_view);
                        }
                        else if (cellViewModel.ViewModel is DefaultPickerTextCellViewModel)
                        {
                            view = (MvxFrameControl)base.GetBindableView(convertView, cellViewModel, parent, Resource.Layout.base_defaultpickertextview_frame_cell_view);
                        }
                        else if (cellViewModel.ViewModel is DefaultSwitchCellViewModel)
                        {
                            view = (MvxFrameControl)base.GetBindableView(convertView, cellViewModel, parent, Resource.Layout.base_defaultswitchcell_frame_cell_view);
                            // Switch cell labels are recoloured in code after inflation, and only
                            // when the label view exists.
                            var textView = view?.FindViewById<TextView>(Resource.Id.textViewText);
                            if (textView != null)
                            {
                                textView.SetTextColor(AppColors.DarkGrayTextColor.ToNativeColor());
                            }
                        }
                        else if (cellViewModel.ViewModel is OptionalAddressViewModel)
                        {
                            // Address and catalog type rows use layouts from the bill-to/ship-to
                            // screens, so a change to those layouts also changes this filter list.
                            view = (MvxFrameControl)base.GetBindableView(convertView, cellViewModel, parent, Resource.Layout.billtoshipto_optionaladdressview_frame_cell_view);
                        }
                        else if (cellViewModel.ViewModel is OptionalCatalogTypeViewModel)
                        {
                            view = (MvxFrameControl)base.GetBindableView(convertView, cellViewModel, parent, Resource.Layout.billtoshipto_optionalcatalogpage_frame_cell_view);
                        }
                        else if (cellViewModel.ViewModel is DefaultSubtitleCellViewModel)
                        {
                            view = (MvxFrameControl)base.GetBindableView(convertView, cellViewModel, parent, Resource.Layout.base_defaultsubtitlecell_frame_cell_view);
                        }
                        else if (cellViewModel.ViewModel is CellGroupViewModel)
                        {
                            // Group cells inflate against the inner CellGroupViewModel directly,
                            // unlike the cases above.
                            view = (MvxFrameControl)base.GetBindableView(convertView, cellViewModel.ViewModel, parent, Resource.Layout.base_cellgrouptableview_frame_cell_view);
                        }
                        else
                        {
                            // An inner view model of any other type falls back to the section
                            // header layout, so an unknown row still renders and does not throw.
                            view = (MvxFrameControl)base.GetBindableView(convertView, cellViewModel.ViewModel, parent, Resource.Layout.base_defaultsectionheader_frame_cell_view);
                        }
                    }
                    else
                    {
                        view = (MvxFrameControl)base.GetBindableView(convertView, cellViewModel.ViewModel, parent, Resource.Layout.base_defaultsectionheader_frame_cell_view);
                    }

                    // The DataContext is set after inflation on every branch, including recycled
                    // rows, so a reused row always shows its current item. The MvxFrameControl
                    // casts above throw if a layout's root is another view type.
                    view.DataContext = cellViewModel.ViewModel;
                    return view;
                }

                // Items that are not FlatListCellViewModel are bound as they are, using the
                // section header layout.
                return base.GetBindableView(convertView, dataContext, parent, Resource.Layout.base_defaultsectionheader_frame_cell_view);
            }
        }
    }
}
