/*
 * Shows a short list of the user's most recent orders in a widget, with a not-found state and
 * links to the full order list and to each order. Initialize sets the localized texts and starts
 * the load. LoadDataInfos asks GetPreviousOrders for one page of five orders, copies them into
 * DataSource, recomputes IsNotFound and then clears IsLoading. On VMI main pages both the query
 * and the View All navigation are narrowed to the VMI service's current location, and every
 * VmiChangeLocationMessage reruns the same load. IsNotFound reads false while IsLoading is true,
 * and the IsLoading setter re-raises IsNotFound so the view follows both flags.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmCross.Commands;
using System.Threading.Tasks;
using System.Windows.Input;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Models.Results;
using Jalnotec.Commerce.API.Services.Attributes;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.ViewModels.Order;
using MvvmCross.Plugin.Messenger;

namespace Jalnotec.Commerce.Core.ViewModels.Widgets
{
    using Order = Jalnotec.Commerce.API.Models.Order;

    public class PreviousOrdersWidgetViewModel : WidgetViewModel
    {
        private readonly IOrderService orderService;
        private readonly IVmiService vmiService;
        private readonly IMvxMessenger messenger;
        /// <summary>
        /// Kept in a field because the MvvmCross messenger holds subscriptions weakly and drops one
        /// once its token is garbage collected; without this reference, location-change reloads
        /// would stop.
        /// </summary>
        private readonly MvxSubscriptionToken token; 

        private PreviousOrdersWidget widget;
        private MvxObservableCollection<Order> dataSource;
        private string viewAllOrdersTitle;
        private string notFoundMessage;
        private bool isNotFound;
        private MvxCommand<Order> selectOrderCommand;
        private ICommand viewAllOrdersCommand;

        /// <summary>
        /// Plain storage with no change notification, unlike the other bindable properties, so a
        /// view bound to it does not see later assignments.
        /// </summary>
        public PreviousOrdersWidget Widget
        {
            get => widget;
            set => widget = value;
        }

        public MvxObservableCollection<Order> DataSource
        {
            get => dataSource;
            set
            {
                dataSource = value;
                RaisePropertyChanged(() => DataSource);
            }
        }

        public string ViewAllOrdersTitle
        {
            get => viewAllOrdersTitle;
            set
            {
                viewAllOrdersTitle = value;
                RaisePropertyChanged(() => ViewAllOrdersTitle);
            }
        }

        public string NotFoundMessage
        {
            get => notFoundMessage;
            set
            {
                notFoundMessage = value;
                RaisePropertyChanged(() => NotFoundMessage);
            }
        }

        /// <summary>
        /// Combines the stored flag with IsLoading, so the not-found message stays hidden during a
        /// load even though the constructor starts the flag at true.
        /// </summary>
        public bool IsNotFound
        {
            get => isNotFound && !IsLoading;
            set
            {
                isNotFound = value;
                RaisePropertyChanged(() => IsNotFound);
            }
        }

        public MvxCommand<Order> SelectOrderCommand
        {
            get
            {
                selectOrderCommand = selectOrderCommand ?? new MvxCommand<Order>(SelectOrder);
                return selectOrderCommand;
            }
        }

        public ICommand ViewAllOrdersCommand
        {
            get
            {
                viewAllOrdersCommand = viewAllOrdersCommand ?? new MvxCommand(ViewAllOrders);
                return viewAllOrdersCommand;
            }
        }

        /// <summary>
        /// IsNotFound must be re-raised here because its getter depends on IsLoading; otherwise a
        /// bound view would keep a stale not-found state after loading ends.
        /// </summary>
        public override bool IsLoading
        {
            get => base.IsLoading;
            set
            {
                base.IsLoading = value;
                RaisePropertyChanged(() => IsNotFound);
            }
        }

        public PreviousOrdersWidgetViewModel(IMvxNavigationService navigationService,
                                             IOrderService orderService,
                                             ITrackingService trackingService,
                                             IVmiService vmiService,
                                             IMvxMessenger messenger) : base(navigationService, trackingService)
        {
            this.orderService = orderService;
            this.vmiService = vmiService;
            this.messenger = messenger;
            IsNotFound = true;

            token = this.messenger.Subscribe<VmiChangeLocationMessage>(OnChangeLocationMessage);
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            ReloadLocalization();
            // LoadDataInfos is async void, so Initialize returns before the orders arrive;
            // DataSource, IsNotFound and IsLoading are updated later through change notifications.
            LoadDataInfos();
        }

        public override void ReloadLocalization()
        {
            base.ReloadLocalization();
            ViewAllOrdersTitle = LocalizationConstants.Keyword.ViewAllOrders.Localized();
            NotFoundMessage = LocalizationConstants.Keyword.PreviousOrdersNotFound.Localized();
        }
        
        /// <summary>
        /// Exceptions from the order service are caught in GetPreviousOrders and become a null
        /// result, which lands in the else branch and yields an empty DataSource.
        /// </summary>
        private async void LoadDataInfos()
        {
            try
            {
                GetOrderCollectionResult orders = await GetPreviousOrders();
                if (orders?.Orders != null)
                {
                    MvxObservableCollection<Order> orderCollection = new MvxObservableCollection<Order>(orders?.Orders);
                    DataSource = orderCollection;
                }
                else
                {
                    DataSource = new MvxObservableCollection<Order>();
                }

                // Both branches above assign a non-null collection, so this is true exactly when
                // zero orders came back, for example after a failed request returned null.
                IsNotFound = DataSource == null || DataSource.Count == 0;
            }
            finally
            {
                // Runs even if assigning DataSource throws, so every load attempt ends with
                // IsLoading cleared.
                IsLoading = false;
            }
        }

        /// <summary>
        /// On a VMI main page the order list receives the current VMI location as its parameter,
        /// which may be null; elsewhere it opens with no parameter.
        /// </summary>
        public async void ViewAllOrders()
        {
            if (PageContentType == ContentType.VmiMain)
            {
                OrderListParameter parameter = new OrderListParameter
                {
                    VmiLocation = vmiService.CurrentVmiLocation
                };

                await navigationService.Navigate<OrderListViewModel, OrderListParameter>(parameter);
            }
            else
            {
                await navigationService.Navigate<OrderListViewModel>();   
            }           
        }
        
        private async Task<GetOrderCollectionResult> GetPreviousOrders()
        {
            try
            {
                // These keys are passed in this order, each turned into its token by
                // GetSortOrderValue and joined with commas into one sort string.
                var sortConditions = new List<OrderSortOrder>
                {
                    OrderSortOrder.OrderNumberDescending,
                    OrderSortOrder.CreatedOnDescending,
                    OrderSortOrder.TotalDescending
                };

                var sort = string.Join(",", sortConditions.Select(o => o.GetSortOrderValue()));
                // Only the first page of five orders is requested, which caps the widget at five
                // rows.
                var parameters = new OrdersQueryParameters()
                {
                    Page = 1,
                    PageSize = 5,
                    Sort = sort
                };

                if (PageContentType == ContentType.VmiMain)
                {
                    VmiLocationModel vmiLocation = vmiService.CurrentVmiLocation;
                    // With no current location the VMI filters stay unset, so the query matches
                    // the one used on other pages.
                    if (vmiLocation != null)
                    {
                        parameters.VmiOrdersOnly = true;
                        parameters.VmiLocationId = vmiLocation.Id;
                    }
                }

                // ConfigureAwait(true) keeps the continuation on the captured context, the same as
                // a plain await.
                return await orderService.GetOrders(parameters).ConfigureAwait(true); 
            }
            catch (Exception exception)
            {
                // Any failure is reported to tracking and returned as null instead of thrown,
                // which lets the async void LoadDataInfos fall back to the empty state.
                trackingService.TrackException(exception);
                return null;
            }
        }
        
        private void SelectOrder(Order order)
        {
            // A null order is ignored; otherwise the order itself becomes the navigation parameter
            // for the detail screen.
            if (order == null)
            {
                return;
            }
            
            navigationService.Navigate(typeof(OrderDetailViewModel), order);
        }
        
        private void OnChangeLocationMessage(VmiChangeLocationMessage vmiChangeLocationMessage)
        {
            LoadDataInfos();
        }
    }
}
