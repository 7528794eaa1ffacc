/*
 * Shows one order's details as a list in the main activity's content frame, with the toolbar title
 * bound to the view model. A private adapter picks a layout per row. The first order-level row
 * becomes the header, later order-level rows become tracking cells, order lines become tappable
 * item cells, and all other rows become shipment cells with a track button. Taps go through
 * adapter handlers to the view model's SelectItemCommand or TrackShipmentCommand. Those handlers
 * are detached from the visible rows when the item source is cleared.
 */
using Android.Content;
using Android.Graphics;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using FFImageLoading;
using FFImageLoading.Views;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.Core.ViewModels.Order;
using Jalnotec.Commerce.Droid.Converters;
using Jalnotec.Commerce.Droid.Fragments.Base;
using Jalnotec.Commerce.Droid.Helpers;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Extensions;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.Plugin.Color.Platforms.Android;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using System;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Droid.Presenters;
using Jalnotec.Commerce.Core.ViewModels.Account;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Selection;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Android.App;
using Jalnotec.Commerce.Core;
using Android.Webkit;
using Microsoft.AppCenter.Crashes;

namespace Jalnotec.Commerce.Droid.Fragments.Order
{
    [MvxFragmentPresentation(
        typeof(MainViewModel),
        Resource.Id.content_frame,
    true)]
    [Register("jalnotec.commerce.droid.fragments.OrderDetailFragment")]
    public class OrderDetailFragment : BaseFragment<OrderDetailViewModel>
    {
        protected override int FragmentId => Resource.Layout.order_detail_fragment;

        protected override bool HasBackButton => true;

        public override void OnCreate(Bundle savedInstanceState)
        {
            // The binding context is ensured before the base OnCreate, so it exists when
            // OnViewCreated casts it for the adapter.
            this.EnsureBindingContextIsSet();
            base.OnCreate(savedInstanceState);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            MvxListView listView = View?.FindViewById<MvxListView>(Resource.Id.data_list);
            // The adapter keeps the view model so its handlers can run commands. It keeps the list
            // so it can later walk the visible child rows.
            var adapter = new OrderDetailAdapter(ViewModel, listView, Activity, (IMvxAndroidBindingContext)BindingContext);
            listView.Adapter = adapter;

            SetupToolbar();
        }

        private void ItemClick(object sender, FlatListCellViewModel item)
        {
            if (item.ViewModel is OrderLine orderLineItem)
                ViewModel?.SelectItemCommand.Execute(orderLineItem);
        }

        private void SetupToolbar()
        {
            // The styling applies only when the toolbar is found. The title is bound afterward by
            // the property-name string "TitleText".
            var toolbar = (DefaultToolbar)View.FindViewById(Resource.Id.toolbar);
            if (toolbar != null)
            {
                toolbar.HasBackButton = HasBackButton;
                toolbar.HasListOptions = false;
                toolbar.PrimaryColor = AppColors.PrimaryColor.ToNativeColor();
                toolbar.SetBackgroundColor(Android.Graphics.Color.White);
                toolbar.SetTitleTextColor(AppColors.MediumGrayTextColor.ToNativeColor());
            }

            var set = this.CreateBindingSet<OrderDetailFragment, OrderDetailViewModel>();
            set.Bind(toolbar).For("TitleText").To(vm => vm.Title);
            set.Apply();
        }

        private class OrderDetailAdapter : MvxAdapter
        {
            private readonly OrderDetailViewModel viewModel;
            private ListView listView;

            public OrderDetailAdapter(OrderDetailViewModel viewModel, ListView listView, Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
            {
                this.viewModel = viewModel;
                this.listView = listView;
            }

            /// <summary>
            /// When ItemsSource is null, this walks every visible child row before the base
            /// refresh. It detaches the row click handler and, where a track button exists, its
            /// click handler, so those rows stop calling into the view model.
            /// </summary>
            public override void NotifyDataSetChanged()
            {
                if (ItemsSource is null)
                {
                    for (int i = 0; i < listView.ChildCount; i++)
                    {
                        var childView = listView.GetChildAt(i);
                        childView.Click -= OnItemClickHandler;

                        var trackButton = childView.FindViewById(Resource.Id.trackButton);
                        if (trackButton != null)
                            trackButton.Click -= OnTrackButtonClickHandler;
                    }
                }

                base.NotifyDataSetChanged();
            }

            /// <summary>
            /// GetView is overridden instead of GetBindableView because the layout choice depends
            /// on the row position as well as the item type.
            /// </summary>
            protected override View GetView(int position, View convertView, ViewGroup parent, int templateId)
            {
                var dataContext = ItemsSource.ElementAt(position);
            
                if (dataContext is FlatListCellViewModel flatListCell)
                {
                    MvxFrameControl view = null;
                    if (string.IsNullOrEmpty(flatListCell.GroupTitle))
                    {
                        // An order-level row is the header only at position 0. For example, items
                        // [order, order, line] give a header, a tracking cell and an item cell.
                        if (flatListCell.ViewModel is OrderDetailViewModel && position == 0)
                        {
                            view = (MvxFrameControl)GetBindableView(convertView, flatListCell, parent, Resource.Layout.order_detail_header_cell);
                        }
                        else if (flatListCell.ViewModel is OrderDetailViewModel)
                        {
                            view = (MvxFrameControl)GetBindableView(convertView, flatListCell, parent, Resource.Layout.order_detail_tracking_cell);
                        }
                        else if (flatListCell.ViewModel is OrderLine)
                        {
                            view = (MvxFrameControl)GetBindableView(convertView, flatListCell, parent, Resource.Layout.order_detail_item_cell);

                            // Removing the handler before adding it keeps a recycled convertView
                            // to one subscription. For example, a row reused three times still
                            // fires OnItemClickHandler once per tap.
                            view.Click -= OnItemClickHandler;
                            view.Click += OnItemClickHandler;
                        }
                        else
                        {
                            view = (MvxFrameControl)GetBindableView(convertView, flatListCell, parent, Resource.Layout.shipment_detail_item_cell);

                            var trackButton = view.FindViewById(Resource.Id.trackButton);
                            if (trackButton != null)
                            {
                                // The tag carries the tracking URL to OnTrackButtonClickHandler.
                                // It is null when the wrapped view model is not a
                                // ShipmentPackageDto.
                                trackButton.Tag = (flatListCell.ViewModel as ShipmentPackageDto)?.TrackingUrl;
                                trackButton.Click -= OnTrackButtonClickHandler;
                                trackButton.Click += OnTrackButtonClickHandler;
                            }
                        }
                    }
                    else
                    {
                        view = (MvxFrameControl)GetBindableView(convertView, flatListCell, parent, Resource.Layout.flat_list_group_cell);
                    }

                    // Every flat-list row gets the wrapper as its data context. OnItemClickHandler
                    // reads the wrapped view model back from it.
                    view.DataContext = flatListCell;
                    return view;
                }

                return base.GetView(position, convertView, parent, Resource.Layout.list_search_view);
            }

            private void OnTrackButtonClickHandler(object sender, EventArgs args)
            {
                // The tracking URL stored in the button's tag becomes the command parameter. A
                // null command or view model does nothing.
                if (sender is Button trackButton)
                    viewModel?.TrackShipmentCommand?.Execute(trackButton.Tag);
            }

            private void OnItemClickHandler(object sender, System.EventArgs args)
            {
                if (sender is MvxFrameControl frameControl)
                {
                    var cellViewModel = (FlatListCellViewModel)frameControl.DataContext;
                    // The inner view model, such as the OrderLine, is passed to the command, not
                    // the FlatListCellViewModel wrapper.
                    viewModel?.SelectItemCommand?.Execute(cellViewModel.ViewModel);
                }
            }
        }
    }
}
