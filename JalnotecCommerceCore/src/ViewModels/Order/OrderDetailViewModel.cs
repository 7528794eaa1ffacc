/*
 * Shows the details of one order: it fetches the full order, derives its display text and
 * visibility flags, and builds the grouped list the view binds to. Prepare stores the order passed
 * in by navigation, and Initialize loads the localized titles and order settings, then calls
 * LoadOrder. LoadOrder asks the order service for the detail by web or ERP number and assigns it
 * to Order. The Order setter runs UpdateViewModelProperties, and then LoadOrder builds the
 * shipment, summary and product groups. Commands let the user track a shipment, open a product,
 * reorder everything, print a PDF or open the order on the website.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Products;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;


namespace Jalnotec.Commerce.Core.ViewModels.Order
{
	/// <summary>
	/// The base class reads the order it works on through the CurrentOrder override below, so what
	/// this class stores in currentOrder is also what the base sees.
	/// </summary>
	public class OrderDetailViewModel : OrderViewModelBase<API.Models.Order>
	{
        #region Private

        // Data Members / UI Components:
        private ListViewGroupViewModel dataSource;

        // Business objects:
        private API.Models.Order order;
        /// <summary>
        /// The order used as the lookup key for LoadOrder. Prepare sets it from the navigation
        /// parameter, and the Order setter replaces it when a non-null detail arrives. While it is
        /// null, LoadOrder returns at once and nothing is fetched.
        /// </summary>
        private API.Models.Order currentOrder;

        // Values
        private string billToCityStatePostalCodeDisplay;
        private string shipToCityStatePostalCodeDisplay;
        /// <summary>
        /// Has no property or change notification. UpdateViewModelProperties writes it and
        /// LoadOrder reads it as the product group title, so it must be set before the groups are
        /// built.
        /// </summary>
        private string productListLabel;
        /// <summary>
        /// Stays null until Initialize has read the settings. While null, the reorder check and the
        /// Show flags in UpdateViewModelProperties skip the settings conditions.
        /// </summary>
        private OrderSettings orderSettings;
        private string reorderButtonTitle;

        private MvxAsyncCommand<string> trackShipmentCommand;
        private MvxAsyncCommand reorderAllProductsCommand;
        private MvxCommand<API.Models.OrderLine> selectItemCommand;

        private bool isReorderViewVisible;
        private bool isShippingAddressVisible;
        private bool isPickUpLocationVisible;
        private bool isShippingMethodInfoVisible;
        private string shippingMethodText;
        private bool isRequestedDeliveryDateVisible;
        private string deliveryDateTitleText;
        private bool isOrderNotesVisible;
        private string subtotalTitle;
        private string discountTitle;
        private string discountValueDisplay;
        private string shippingHandlingTitle;
        private string shippingHandlingValueDisplay;
        private string otherChargesTitle;
        private string otherChargesValueDisplay;
        private string taxTitle;
        private string totalTitle;
        private string orderNumberTitle;
        private string webOrderNumberTitle;
        private string orderDateTitle;
        private string orderStatusTitle;
        private string orderNotesTitle;
        private string shippingMethodTitle;
        private string termsTitle;
        private string shippingAddressTitle;
        private string billingAddressTitle;
        private string pickUpLocationTitle;
        private string poNumberTitle;

        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the data source.
        /// </summary>
        /// <value>
        /// The data source.
        /// </value>
        public ListViewGroupViewModel DataSource
        {
            get { return dataSource; }

            set
            {
                dataSource = value;
                RaisePropertyChanged(() => DataSource);
            }
        }

        /// <summary>
        /// Every display value that depends on the order is recomputed in the setter. A null value
        /// still clears the display fields, but the previous lookup key is kept.
        /// </summary>
        public API.Models.Order Order
        {
            get { return this.order; }

            set
            {
                this.order = value;
                // Setting a non-null Order also resets currentOrder, so the next LoadOrder fetches by the
                // loaded detail's numbers rather than by the navigation parameter.
                this.currentOrder = this.order ?? this.currentOrder;
                this.RaisePropertyChanged(() => this.Order);
                this.UpdateViewModelProperties();
            }
        }

        /// <summary>
        /// Returns the lookup key rather than the loaded detail, so before the first load completes
        /// it is still the order passed to Prepare.
        /// </summary>
        protected override API.Models.Order CurrentOrder => currentOrder;

        public string BillToCityStatePostalCodeDisplay
        {
            get { return this.billToCityStatePostalCodeDisplay; }
            set
            {
                this.billToCityStatePostalCodeDisplay = value;
                this.RaisePropertyChanged(() => this.BillToCityStatePostalCodeDisplay);
            }
        }

        public string ShipToCityStatePostalCodeDisplay
        {
            get { return this.shipToCityStatePostalCodeDisplay; }
            set
            {
                this.shipToCityStatePostalCodeDisplay = value;
                this.RaisePropertyChanged(() => this.ShipToCityStatePostalCodeDisplay);
            }
        }

        public OrderSettings OrderSettings
        {
            get => this.orderSettings;
            set
            {
                this.orderSettings = value;
                this.RaisePropertyChanged(() => this.OrderSettings);
            }
        }

        public string ReorderButtonTitle
        {
            get => this.reorderButtonTitle;
            set
            {
                this.reorderButtonTitle = value;
                this.RaisePropertyChanged(() => this.ReorderButtonTitle);
            }
        }

        public MvxAsyncCommand<string> TrackShipmentCommand
        {
            get
            {
                // Created on first access and cached, so bindings always get the same command
                // instance.
                trackShipmentCommand = trackShipmentCommand ?? new MvxAsyncCommand<string>(TrackShipment);
                return trackShipmentCommand;
            }
        }

        public MvxAsyncCommand ReorderAllProductsCommand
        {
            get
            {
                // The reorder confirmation method is not defined in this class and is reached
                // through the base type.
                reorderAllProductsCommand = reorderAllProductsCommand ?? new MvxAsyncCommand(DisplayReorderAllProductsConfirmationAlert);
                return reorderAllProductsCommand;
            }
        }

        /// <summary>
        /// Prefers the web order number and falls back to the ERP number. For example, a web number
        /// of W100 gives redirectto/OrderDetailPage?ordernumber=W100, an empty web number with ERP
        /// 5521 uses 5521, and null is returned when neither is set or no order is loaded.
        /// </summary>
        protected override string WebsitePath
        {
            get
            {
                string path = null;
                if (this.order != null)
                {
                    string webOrderNumber = this.order.WebOrderNumber;
                    string orderNumber = !string.IsNullOrEmpty(webOrderNumber) ? webOrderNumber : this.order.ErpOrderNumber;
                    if (!string.IsNullOrEmpty(orderNumber))
                    {
                        path = "redirectto/OrderDetailPage?ordernumber=" + orderNumber;
                    }
                }

                return path;
            }
        }

        /// <summary>
        /// Picks the number the same way as WebsitePath and adds the ship-to postal code. A null
        /// postal code concatenates as empty, giving
        /// Order/GetPdf?orderNumber=W100&amp;stPostalCode= with nothing after the last equals sign.
        /// </summary>
        private string PrintPath
        {
            get
            {
                string path = null;
                if (this.order != null)
                {
                    string webOrderNumber = this.order.WebOrderNumber;
                    string orderNumber = !string.IsNullOrEmpty(webOrderNumber) ? webOrderNumber : this.order.ErpOrderNumber;

                    if (!string.IsNullOrEmpty(orderNumber))
                    {
                        path = "Order/GetPdf?orderNumber=" + orderNumber + "&stPostalCode=" + this.order.ShipToPostalCode;
                    }
                }

                return path;
            }
        }

        public MvxCommand<API.Models.OrderLine> SelectItemCommand
        {
            get
            {
                selectItemCommand = selectItemCommand ?? new MvxCommand<API.Models.OrderLine>(SelectItem);
                return selectItemCommand;
            }
		}

        public bool IsReorderViewVisible
        {
            get { return this.isReorderViewVisible; }
            set
            {
                this.isReorderViewVisible = value;
                this.RaisePropertyChanged(() => this.IsReorderViewVisible);
            }
        }

        public bool IsShippingAddressVisible
        {
            get { return this.isShippingAddressVisible; }
            set
            {
                this.isShippingAddressVisible = value;
                this.RaisePropertyChanged(() => this.IsShippingAddressVisible);
            }
        }

        public bool IsPickUpLocationVisible
        {
            get { return this.isPickUpLocationVisible; }
            set
            {
                this.isPickUpLocationVisible = value;
                this.RaisePropertyChanged(() => this.IsPickUpLocationVisible);
            }
        }

        /// <summary>
        /// Set only by UpdateViewModelProperties, from the fulfillment method and ship code.
        /// </summary>
        public bool IsShippigMethodInfoVisible
        {
            get { return this.isShippingMethodInfoVisible; }
            set
            {
                this.isShippingMethodInfoVisible = value;
                this.RaisePropertyChanged(() => this.IsShippigMethodInfoVisible);
            }
        }

        public string ShippingMethodText
        {
            get { return this.shippingMethodText; }
            set
            {
                this.shippingMethodText = value;
                this.RaisePropertyChanged(() => this.ShippingMethodText);
            }
        }

        public bool IsRequestedDeliveryDateVisible
        {
            get { return this.isRequestedDeliveryDateVisible; }
            set
            {
                this.isRequestedDeliveryDateVisible = value;
                this.RaisePropertyChanged(() => this.IsRequestedDeliveryDateVisible);
            }
        }

        /// <summary>
        /// Holds either the pick-up or the delivery wording, chosen from the fulfillment method
        /// when a requested date exists.
        /// </summary>
        public string RequestedDateTitleText
        {
            get
            {
                return this.deliveryDateTitleText;
            }

            set
            {
                this.deliveryDateTitleText = value;
                this.RaisePropertyChanged(() => this.RequestedDateTitleText);
            }
        }

        /// <summary>
        /// Unlike the other display properties, it raises no PropertyChanged. It is assigned only
        /// when the order has a requested delivery date, so otherwise it keeps whatever value it
        /// had before.
        /// </summary>
        public string RequestedDateText { get; private set; }


        public bool IsOrderNotesVisible
        {
            get { return this.isOrderNotesVisible; }
            set
            {
                this.isOrderNotesVisible = value;
                this.RaisePropertyChanged(() => this.IsOrderNotesVisible);
            }
        }

        public string SubtotalTitle
        {
            get => this.subtotalTitle;
            set
            {
                this.subtotalTitle = value;
                this.RaisePropertyChanged(() => this.SubtotalTitle);
            }
        }

        public string DiscountTitle
        {
            get => this.discountTitle;
            set
            {
                this.discountTitle = value;
                this.RaisePropertyChanged(() => this.DiscountTitle);
            }
        }

        public string DiscountValueDisplay
        {
            get => this.discountValueDisplay;
            set
            {
                this.discountValueDisplay = value;
                this.RaisePropertyChanged(() => this.DiscountValueDisplay);
            }
        }

        public string ShippingHandlingTitle
        {
            get
            {
                return this.shippingHandlingTitle;
            }

            set
            {
                this.shippingHandlingTitle = value;
                this.RaisePropertyChanged(() => this.ShippingHandlingTitle);
            }
        }

        public string ShippingHandlingValueDisplay
        {
            get => this.shippingHandlingValueDisplay;
            set
            {
                this.shippingHandlingValueDisplay = value;
                this.RaisePropertyChanged(() => this.ShippingHandlingValueDisplay);
            }
        }

        public string OtherChargesTitle
        {
            get => this.otherChargesTitle;
            set
            {
                this.otherChargesTitle = value;
                this.RaisePropertyChanged(() => this.OtherChargesTitle);
            }
        }

        public string OtherChargesValueDisplay
        {
            get => this.otherChargesValueDisplay;
            set
            {
                this.otherChargesValueDisplay = value;
                this.RaisePropertyChanged(() => this.OtherChargesValueDisplay);
            }
        }

        public string TaxTitle
        {
            get => this.taxTitle;
            set
            {
                this.taxTitle = value;
                this.RaisePropertyChanged(() => this.TaxTitle);
            }
        }

        public string TotalTitle
        {
            get => this.totalTitle;
            set
            {
                this.totalTitle = value;
                this.RaisePropertyChanged(() => this.TotalTitle);
            }
        }
        
        public string OrderNumberTitle
        {
            get => this.orderNumberTitle;
            set
            {
                this.orderNumberTitle = value;
                this.RaisePropertyChanged(() => this.OrderNumberTitle);
            }
        }

        public string WebOrderNumberTitle
        {
            get => this.webOrderNumberTitle;
            set
            {
                this.webOrderNumberTitle = value;
                this.RaisePropertyChanged(() => this.WebOrderNumberTitle);
            }
        }

        public string OrderDateTitle
        {
            get => this.orderDateTitle;
            set
            {
                this.orderDateTitle = value;
                this.RaisePropertyChanged(() => this.OrderDateTitle);
            }
        }

        public string OrderStatusTitle
        {
            get => this.orderStatusTitle;
            set
            {
                this.orderStatusTitle = value;
                this.RaisePropertyChanged(() => this.OrderStatusTitle);
            }
        }

        public string OrderNotesTitle
        {
            get => this.orderNotesTitle;
            set
            {
                this.orderNotesTitle = value;
                this.RaisePropertyChanged(() => this.OrderNotesTitle);
            }
        }

        public string ShippingMethodTitle
        {
            get => this.shippingMethodTitle;
            set
            {
                this.shippingMethodTitle = value;
                this.RaisePropertyChanged(() => this.ShippingMethodTitle);
            }
        }

        public string TermsTitle
        {
            get => this.termsTitle;
            set
            {
                this.termsTitle = value;
                this.RaisePropertyChanged(() => this.TermsTitle);
            }
        }

        public string ShippingAddressTitle
        {
            get => this.shippingAddressTitle;
            set
            {
                this.shippingAddressTitle = value;
                this.RaisePropertyChanged(() => this.ShippingAddressTitle);
            }
        }

        public string BillingAddressTitle
        {
            get => this.billingAddressTitle;
            set
            {
                this.billingAddressTitle = value;
                this.RaisePropertyChanged(() => this.BillingAddressTitle);
            }
        }

        public string PickUpLocationTitle
        {
            get => this.pickUpLocationTitle;
            set
            {
                this.pickUpLocationTitle = value;
                this.RaisePropertyChanged(() => this.PickUpLocationTitle);
            }
        }

        public string PONumberTitle
        {
            get => this.poNumberTitle;
            set
            {
                this.poNumberTitle = value;
                this.RaisePropertyChanged(() => this.PONumberTitle);
            }
		}


		#endregion

		#region Protected Properties

		/// <summary>
		/// Used both for the screen-view analytics event and for the print log and print event.
		/// </summary>
		protected override string ScreenName => AnalyticsConstants.ScreenNameOrderDetail;
		#endregion

		#region Constructor
		public OrderDetailViewModel
		(
			IWebsiteService websiteService,
			IAppConfigurationService appConfigurationService,
			ITrackingService trackingService,
			IClientService clientService,
			IDeviceService deviceService,
			IHapticFeedbackService hapticFeedbackService,
			INetworkService networkService,
			IPlatformService platformService,
			IMvxNavigationService navigationService,
			ICartLineService cartLineService,
			ICartService cartService,
			ILocalStorageService localStorageService,
			IOrderService orderService,
			ISettingsService settingsService
		) : base
		(
			websiteService,
			appConfigurationService,
			trackingService,
			clientService,
			deviceService,
			hapticFeedbackService,
			networkService,
			platformService,
			navigationService,
			cartLineService,
			cartService,
			localStorageService,
			orderService,
			settingsService
		)
		{
		}
		#endregion

		#region Public

		public enum OrderDetailItemType
		{
			MainInformation,
			Section,
			ShipmentItem,
			SummaryItem,
			ProductItem,
		}

		/// <summary>
		/// Prepares this instance.
		/// </summary>
		public override void Prepare(API.Models.Order parameter)
		{
			this.currentOrder = parameter;
        }

		// The order's lines come in one response, so there is no further page to load.
		protected override Task LoadMore() => Task.CompletedTask;

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		public override async Task Initialize()
		{
			// ReloadLocalization also starts a LoadOrder that it does not wait for. The awaited
			// LoadOrder at the end runs after OrderSettings is assigned, so the reorder visibility
			// and Show flags it produces take the settings into account.
			await base.Initialize();

			this.ReloadLocalization();

			this.HasOverflowMenu = true;

			var settings = await this.settingsService.GetSettingsAsync();
			// Null-conditional access means missing settings simply leave OrderSettings null,
			// which LoadOrder and UpdateViewModelProperties both handle.
			OrderSettings = settings?.SettingsCollection?.OrderSettings;

			await this.LoadOrder();
		}

		/// <summary>
		/// Views the appeared.
		/// </summary>
		public override void ViewAppeared()
		{
			base.ViewAppeared();

			// Null identifiers are sent as empty strings, so the event always carries all three
			// properties when an order key exists.
			if (CurrentOrder != null)
			{
				trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName)
					.WithProperty(AnalyticsConstants.EventPropertyOrderId, this.CurrentOrder.Id ?? string.Empty)
					.WithProperty(AnalyticsConstants.EventPropertyErpOrderNumber, this.CurrentOrder.ErpOrderNumber ?? string.Empty)
					.WithProperty(AnalyticsConstants.EventPropertyWebOrderNumber, this.CurrentOrder.WebOrderNumber ?? string.Empty));
			}
			else
			{
				trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName));
			}
		}

		/// <summary>
		/// Resets every static title in the current language, then reloads the order so the group
		/// titles and product label, which are built during loading, are localized too.
		/// </summary>
		protected override async void ReloadLocalization()
		{
			Title = LocalizationConstants.Keyword.OrderDetails.Localized();
			this.ReorderButtonTitle = LocalizationConstants.Keyword.Reorder.Localized();
			this.SubtotalTitle = LocalizationConstants.Keyword.Subtotal.Localized();
			this.DiscountTitle = LocalizationConstants.Keyword.Discounts.Localized();
			this.TotalTitle = LocalizationConstants.Keyword.Total.Localized();
			this.ShippingHandlingTitle = LocalizationConstants.Keyword.ShippingHandling.Localized();
			this.OtherChargesTitle = LocalizationConstants.Keyword.OtherCharges.Localized();
			this.TaxTitle = LocalizationConstants.Keyword.Tax.Localized();
			this.ShippingAddressTitle  = LocalizationConstants.Keyword.ShippingAddress.Localized();
			this.BillingAddressTitle  = LocalizationConstants.Keyword.BillingAddress.Localized();
			this.OrderNumberTitle = LocalizationConstants.Keyword.OrderNumberSign.Localized();
			this.WebOrderNumberTitle = LocalizationConstants.Keyword.WebOrderNumberSign.Localized();
			this.OrderDateTitle = LocalizationConstants.Keyword.OrderDate.Localized();
			this.OrderStatusTitle = LocalizationConstants.Keyword.OrderStatus.Localized();
			this.TermsTitle = LocalizationConstants.Keyword.Terms.Localized();
			this.ShippingMethodTitle = LocalizationConstants.Keyword.ShippingMethod.Localized();
			this.PickUpLocationTitle = LocalizationConstants.Keyword.PickUpLocation.Localized();
			this.PONumberTitle = LocalizationConstants.Keyword.PONumberSign.Localized();
			this.OrderNotesTitle = LocalizationConstants.Keyword.OrderNotes.Localized();
			// Because the method is async void, an exception rethrown by LoadOrder is caught here;
			// LoadOrder has already tracked it.
			try
			{
				await this.LoadOrder();
			}
			catch (Exception)
			{
			}
		}

		#endregion

		#region ToolMenu methods

		/// <summary>
		/// Replaces whatever items the base menu had with exactly two entries, Print and View on
		/// Website.
		/// </summary>
		protected override IToolMenu GetOverflowToolMenu()
		{
			var menu = base.GetOverflowToolMenu();

			menu.Items = new List<IToolMenuItem>()
			{
				new ToolMenuItem()
				{
					Title = LocalizationConstants.Keyword.Print.Localized(),
					Action = PrintPdf
				},
				new ToolMenuItem()
				{
					Title = LocalizationConstants.Keyword.ViewOnWebsite.Localized(),
					Action = ViewOnWebsite
				},
			};

			return menu;
		}

		#endregion

		#region LoadOrder methods

		protected async Task LoadOrder()
		{
			if (this.currentOrder == null)
			{
				return;
			}

			try
			{
				this.IsLoading = true;
				this.IsReorderViewVisible = false;

				// Uses the web number when present, otherwise the ERP number. For example, web ""
				// with ERP 5521 fetches 5521.
				string number = string.IsNullOrEmpty(this.currentOrder.WebOrderNumber)
					? this.currentOrder.ErpOrderNumber
					: this.currentOrder.WebOrderNumber;

				API.Models.Order detail = await this.orderService.GetOrder(number);
				// When offline, a null result shows the offline message. Loading still continues
				// with a null detail, which clears the display fields and leaves only the groups
				// that tolerate a missing order.
				if (detail == null && this.IsOffline)
				{
					this.ShowOfflineMessage = true;
				}

				if (detail?.OrderPromotions != null)
				{
					// Select is lazy, so the ToList call is what forces each promotion to be
					// modified in place. Each amount gets a leading "- " and each name is wrapped
					// in the localized promo format.
					detail.OrderPromotions.Select(o =>
						{
							o.AmountDisplay = "- " + o.AmountDisplay;
							o.Name = string.Format(LocalizationConstants.Keyword.Promo.Localized(), o.Name);
							return o;
						})
						.ToList();
				}

				// Assigning Order runs UpdateViewModelProperties before any group is built, which
				// is what gives productListLabel its value for the product group below.
				this.Order = detail;


				// The reorder view is shown only when every condition holds. With settings,
				// checkout must exist, the settings must allow reordering and the order must allow
				// adding to cart. Without settings, the reorder permission is not checked. Any
				// false value hides the view.
				var hasCheckout = await this.appConfigurationService.HasCheckout();
				if (this.orderSettings != null)
				{
					hasCheckout &= this.orderSettings.CanReorderItems && this.order != null && this.order.CanAddToCart;
				}
				else
				{
					hasCheckout &= this.order != null && this.order.CanAddToCart;
				}

				this.IsReorderViewVisible = hasCheckout;

				// Groups are added in a fixed order: shipments (only when at least one package
				// exists), then the order summary, then the product lines.
				MvxObservableCollection<CellGroupViewModel> cellGroups = new MvxObservableCollection<CellGroupViewModel>();

				if (this.order?.ShipmentPackages != null && this.order.ShipmentPackages.Count > 0)
				{
					// The track and ship-date titles are written onto each package model, so the
					// shipment cells can show them without going back to this view model.
					this.order.ShipmentPackages.ForEach(o =>
					{
						o.TrackButtonTitle = LocalizationConstants.Keyword.Track.Localized();
						o.ShipDateTitle = LocalizationConstants.Keyword.ShipDate.Localized();
					});

					cellGroups.Add(new CellGroupViewModel
					{
						GroupTitle = LocalizationConstants.Keyword.Shipments.Localized().ToUpper(),
						Cells = new MvxObservableCollection<object>(this.order.ShipmentPackages)
					});
				}

				if (this.order != null)
				{
					// The summary group's single cell is this view model, so its cell binds
					// directly to the title and value properties defined here.
					cellGroups.Add(new CellGroupViewModel
					{
						GroupTitle = LocalizationConstants.Keyword.OrderSummary.Localized().ToUpper(),
						Cells = new MvxObservableCollection<object> { this }
					});
				}

				// A non-null but empty line list still adds a group, titled with a count of zero.
				if (this.order?.OrderLines != null)
				{
					cellGroups.Add(new CellGroupViewModel
					{
						GroupTitle = this.productListLabel,
						Cells = new MvxObservableCollection<object>(this.order.OrderLines)
					});
				}

				// Replaces the localized screen title with the order number, or with null when no
				// detail was loaded.
				this.Title = this.Order?.OrderNumber;
				DataSource = new ListViewGroupViewModel
				{
					HeaderViewModel = this,
					SectionViewModels = cellGroups
				};
			}
			catch(Exception ex)
			{
				// The exception is recorded and then rethrown to the caller. The finally block
				// clears IsLoading on success and on failure alike.
				this.trackingService.TrackException(ex);
				throw;
			}
			finally
			{
				this.IsLoading = false;
			}
		}

		/// <summary>
		/// Recomputes the derived display strings and flags from the current order. It is called
		/// from the Order setter, so it runs on every assignment, including null.
		/// </summary>
		protected void UpdateViewModelProperties()
		{
			// With no order, only the amounts, the city lines, the shipping method and the product
			// label are reset. The other visibility flags keep their earlier values.
			if (this.order == null)
			{
				this.BillToCityStatePostalCodeDisplay = string.Empty;
				this.ShipToCityStatePostalCodeDisplay = string.Empty;
				this.productListLabel = LocalizationConstants.Keyword.Products.Localized().ToUpper();
				this.IsShippigMethodInfoVisible = false;
				this.ShippingMethodText = null;
				this.DiscountValueDisplay = string.Empty;
				this.ShippingHandlingValueDisplay = string.Empty;
				this.OtherChargesValueDisplay = string.Empty;
				return;
			}

			// Shipping and handling are shown as one figure, rounded to two places with thousands
			// separators. For example, 5.50 + 2.25 gives the currency symbol followed by 7.75, and
			// 1234.567 gives 1,234.57. A zero sum gives an empty string, so nothing is displayed.
			var shippingAndHandling = this.order.ShippingCharges + this.order.HandlingCharges;
			this.ShippingHandlingValueDisplay = shippingAndHandling.Equals(0) ? string.Empty : $"{CoreConstants.CurrencySymbol}{decimal.Round(shippingAndHandling, 2):#,##0.00}";
			this.OtherChargesValueDisplay = this.order.OtherCharges.Equals(0) ? string.Empty : this.order.OtherChargesDisplay;
			// A zero discount shows nothing; otherwise the preformatted amount gets a leading
			// minus sign.
			this.DiscountValueDisplay = this.order.OrderDiscountAmount.Equals(0) ? string.Empty : "-" + this.order.OrderDiscountAmountDisplay;
			// The parts are joined as "City, State Postal". Null parts concatenate as empty, so an
			// address with all three missing yields just a comma and a space.
			this.BillToCityStatePostalCodeDisplay = this.order.BillToCity + ", " + this.order.BillToState + " " + this.order.BillToPostalCode;
			this.ShipToCityStatePostalCodeDisplay = this.order.ShipToCity + ", " + this.order.ShipToState + " " + this.order.ShipToPostalCode;
			// ProductItems is localized like the other keywords before it is used as a format
			// string.
			this.productListLabel = this.order.OrderLines == null ? LocalizationConstants.Keyword.Products.Localized().ToUpper() :
				string.Format(LocalizationConstants.Keyword.ProductItems.Localized(), this.order.OrderLines.Count).ToUpper();

			if (OrderSettings != null)
			{
				// These flags are written onto the order model itself, not onto this view model,
				// so the cells bound to the order read them directly. Each flag needs both a
				// non-empty value and the matching setting.
				this.order.ShowWebOrderNumber = !string.IsNullOrEmpty(this.order.ErpOrderNumber) && this.OrderSettings.ShowWebOrderNumber;
				this.order.ShowPoNumber = !string.IsNullOrEmpty(this.order.CustomerPO) && this.OrderSettings.ShowPoNumber;
				this.order.ShowTermsCode = !string.IsNullOrEmpty(this.order.Terms) && this.OrderSettings.ShowTermsCode;
			}

			// An empty or "Ship" fulfillment method counts as shipping. The method row appears
			// only when a ship code exists, and its text prefers the ship-via description over the
			// raw code.
			if (string.IsNullOrEmpty(this.order.FulfillmentMethod) || this.order.FulfillmentMethod == "Ship")
			{
				if (this.order.ShipCode != null)
				{
					this.IsShippigMethodInfoVisible = true;
					this.ShippingMethodText = this.order.ShipViaDescription ?? this.order.ShipCode;
				}
				else
				{
					this.IsShippigMethodInfoVisible = false;
				}
			}
			else
			{
				this.IsShippigMethodInfoVisible = false;
			}

			// The address and pick-up flags cover separate values: an empty or "Ship" method shows
			// the address, "PickUp" shows the location, and any other value hides both.
			IsShippingAddressVisible = this.order.FulfillmentMethod == "Ship" || string.IsNullOrEmpty(this.order.FulfillmentMethod);
			IsPickUpLocationVisible = this.order.FulfillmentMethod == "PickUp";

			// The date title switches to the pick-up wording only for "PickUp" and uses the
			// delivery wording for every other method.
			IsRequestedDeliveryDateVisible = this.order.RequestedDeliveryDateDisplay.HasValue;
			if (isRequestedDeliveryDateVisible){
				RequestedDateTitleText = this.order.FulfillmentMethod == "PickUp" ? LocalizationConstants.Keyword.RequestPickUpDate.Localized() : LocalizationConstants.Keyword.RequestDeliveryDate.Localized();
				RequestedDateText = this.order.RequestedDeliveryDateDisplay.HasValue ? this.order.RequestedDeliveryDateDisplay.Value.ToString(CoreConstants.DateFormatString) : string.Empty;
			}

			// Notes made only of whitespace count as no notes, so the section stays hidden.
			IsOrderNotesVisible = !string.IsNullOrWhiteSpace(this.order.Notes);
		}

		#endregion

		#region TrackShipment method
		private async Task TrackShipment(string shipmentUrl)
		{
			const string pattern = @"\b(?:https?://|www\.)\S+\b";
			var regex = new Regex(pattern, RegexOptions.IgnoreCase);
			var match = regex.Match(shipmentUrl);
			var trackingUrl = match.Value;

			var parameter = new WebContentViewModelParameter
			{
				Title = LocalizationConstants.Keyword.TrackShipment.Localized(),
				WebUrl = trackingUrl
			};

			await this.navigationService.Navigate(typeof(WebContentViewModel), parameter);
		}
		#endregion

		#region Reorder Methods

		private void SelectItem(OrderLine orderLine)
		{
			// Lines without a product id are ignored. A product id that is not in GUID format
			// makes the Guid constructor throw.
			if (orderLine != null && orderLine?.ProductId != null)
			{
				API.Models.Product product = new API.Models.Product
				{
					Id = new Guid(orderLine.ProductId),
					UrlSegment = orderLine.ProductUri
				};
				// The navigation task is not awaited, so this method returns before the product
				// screen opens.
				this.navigationService.Navigate<ProductDetailViewModel, API.Models.Product>(product);
			}
		}

		#endregion

        #region PPrint
        /// <summary>
        /// This is an async void handler for the menu item, so exceptions from GetAuthorizedURL are
        /// not caught here. A null authorized address shows the data error popup instead of opening
        /// a browser.
        /// </summary>
        private async void PrintPdf()
        {
            Utils.Logger.Logger.LogInfo("PrintPDF {0} WebsitePath: {1} ", this.ScreenName, this.PrintPath);
            var uri = await this.websiteService.GetAuthorizedURL(this.PrintPath);
            if (uri != null)
            {
                this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventPrintPdf, this.ScreenName).WithProperty(AnalyticsConstants.EventPropertyUrl, uri));
                this.platformService.DisplayUrl(uri);
            }
            else
            {
                this.DisplayDataErrorPopup();
            }
        }

        #endregion
    }
}
