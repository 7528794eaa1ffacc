/*
 * Lists invoices in a swipeable list where tapping a row or completing its swipe action both
 * select that invoice, and scrolling reports the last visible invoice to the view model.
 * OnViewCreated wires the scroll handler and installs an adapter that gets the view model's
 * SelectInvoiceCommand. When the adapter binds a row, it stores the item's position in the row's
 * Tag. The click and swipe handlers read that Tag back to fetch the invoice and run the command.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.ViewModels.Invoice;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using Jalnotec.Commerce.Droid.Presenters;
using MvvmCross.Binding.Extensions;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Plugin.Color.Platforms.Android;

namespace Jalnotec.Commerce.Droid.Fragments.Invoice
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, addToBackStack: false)]
    [Register("InvoiceFragment")]
    public class InvoiceFragment : BaseFragment<InvoiceViewModel>
    {
        private DefaultToolbar toolbar;

        protected override int FragmentId => Resource.Layout.Fragment_Invoice;

        protected override bool HasBackButton => true;

	    public override void OnViewCreated(View view, Bundle savedInstanceState)
	    {
		    base.OnViewCreated(view, savedInstanceState);
		    // Nothing is wired if the layout has no SwipeToListView with this id, so the screen
		    // then has neither an adapter nor scroll reporting.
		    if (view.FindViewById<SwipeToListView>( Resource.Id.listView ) is SwipeToListView listView )
		    {
				listView.ScrollStateChanged += ListViewOnScrollStateChanged;
				
				// The command is copied once here, so if the view model later replaces
				// SelectInvoiceCommand, the adapter keeps the earlier one.
				var adapter = new InvoiceAdapter(Activity, listView, BindingContext)
				{
					SelectInvoiceCommand = ViewModel?.SelectInvoiceCommand
				};
			    listView.Adapter = adapter;
		    }
	    }

		private async void ListViewOnScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
	    {
		    if (!(View.FindViewById<SwipeToListView>( Resource.Id.listView ) is SwipeToListView listView))
		    {
			    return;
		    }

			// Only the last visible row is reported, once for each scroll state change, and
			// adapter positions are taken as ModelList indexes. For example, with 20 invoices and
			// rows 12 to 15 on screen, index is 15 and ModelList[15] goes to
			// InvoiceAppearingCommand.
			var index = listView.LastVisiblePosition;
			// A null view model or list makes this comparison false, so no command runs; an index
			// at or past the count, or -1 when no row is shown, is skipped too.
			if (index >= 0 && index < ViewModel?.ModelList?.Count)
			{
				await ViewModel?.InvoiceAppearingCommand?.ExecuteAsync(ViewModel?.ModelList[index]);
			}
		}

	    private class InvoiceAdapter : MvxAdapter
	    {
		    /// <summary>
		    /// This is kept so NotifyDataSetChanged can walk the rows currently on screen.
		    /// </summary>
		    private readonly SwipeToListView listView;

			public MvxCommand<InvoiceItemViewModel> SelectInvoiceCommand { get; set; }

		    public InvoiceAdapter(Android.Content.Context context, SwipeToListView listView, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
		    {
			    this.listView = listView;
		    }

		    public override int Count
		    {
			    // A null ItemsSource counts as zero rows.
			    get { return ItemsSource?.Count() ?? 0; }
		    }

		    protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
		    {
			    if (base.GetBindableView(convertView, dataContext, parent, templateId) is SwipeToListItemView swipeView)
			    {
				    // The position is looked up at bind time because recycled views get rebound to
				    // other items. ViewItemDetail depends on this Tag to find the invoice.
				    swipeView.Tag = ItemsSource.GetPosition(dataContext);
					// Removing before adding keeps exactly one subscription for each handler when
					// a recycled view is bound again, so one tap runs the command once.
					swipeView.OnClickCompleted -= ItemClickCompleted;
				    swipeView.OnClickCompleted += ItemClickCompleted;

				    swipeView.OnSwipeActionCompleted -= SwipeActionCompleted;
				    swipeView.OnSwipeActionCompleted += SwipeActionCompleted;

				    // Each text view is colored only if the row layout contains it, and any
				    // missing id is skipped.
				    if (swipeView.FindViewById<TextView>( Resource.Id.txtTotalDesc ) is TextView totalDescription)
				    {
					    totalDescription.SetTextColor(AppColors.PrimaryColor.ToNativeColor());
				    }

				    if (swipeView.FindViewById<TextView>( Resource.Id.txtTotalValue ) is TextView total)
				    {
					    total.SetTextColor(AppColors.LightGrayTextColor.ToNativeColor());
				    }

				    if (swipeView.FindViewById<TextView>( Resource.Id.txtDate ) is TextView date)
				    {
					    date.SetTextColor(AppColors.LightGrayTextColor.ToNativeColor());
				    }

				    if (swipeView.FindViewById<TextView>( Resource.Id.txtInvoiceId ) is TextView invoiceId)
				    {
					    invoiceId.SetTextColor(AppColors.LightGrayTextColor.ToNativeColor());
				    }

				    if (swipeView.FindViewById<TextView>( Resource.Id.txtShipValue ) is TextView shippingValue)
				    {
					    shippingValue.SetTextColor(AppColors.LightGrayTextColor.ToNativeColor());
				    }

				    return swipeView;
			    }

			    return base.GetBindableView(convertView, dataContext, parent, templateId);
		    }

		    public override void NotifyDataSetChanged()
		    {
			    // When the source has been cleared, the rows still on screen are detached from
			    // both handlers before the base refresh, so they no longer call ViewItemDetail.
			    if (ItemsSource == null)
			    {
				    for (var i = 0; i < listView?.ChildCount; i++)
				    {
					    if (listView?.GetChildAt(i) is SwipeToListItemView itemView)
					    {
						    itemView.OnClickCompleted -= ItemClickCompleted;
						    itemView.OnSwipeActionCompleted -= SwipeActionCompleted;
					    }
				    }
			    }

			    base.NotifyDataSetChanged();
		    }

		    /// <summary>
		    /// Finishing a swipe action and finishing a click lead to the same selection.
		    /// </summary>
		    private void SwipeActionCompleted(object sender, EventArgs args)
		    {
			    if (sender is SwipeToListItemView swipeToListItemView)
			    {
				    ViewItemDetail(swipeToListItemView);
			    }
		    }

			private void ItemClickCompleted(object sender, EventArgs args)
		    {
			    if (sender is SwipeToListItemView swipeToListItemView)
			    {
				    ViewItemDetail(swipeToListItemView);
			    }
		    }

		    private void ViewItemDetail(SwipeToListItemView swipeToListItemView)
		    {
			    // Reads back the position that GetBindableView stored on the row.
			    var position = (int)(swipeToListItemView?.Tag);

			    // An item that is not an InvoiceItemViewModel is ignored, and so is a call when no
			    // command was set.
			    var invoice = ItemsSource?.ElementAt(position) as InvoiceItemViewModel;
			    if (invoice != null)
			    {
				    SelectInvoiceCommand?.Execute(invoice);
			    }
		    }
	    }
	}
}
