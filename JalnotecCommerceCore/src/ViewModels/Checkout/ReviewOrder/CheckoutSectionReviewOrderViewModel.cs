/*
 * Builds the read-only order review step of checkout: a header of cart totals and promotions, plus
 * grouped cells for billing, shipping or pick-up, payment, notes and the cart lines. Initialize
 * fetches the will-call setting first, then ReloadData reads the cart, the session and the
 * checkout promotions and rebuilds every group from scratch, publishing them together through
 * Sections. ReloadLocalization rewrites the header titles, starts an async fetch of an optional
 * site message and rebuilds. When that message arrives, the list is rebuilt again so the message
 * appears under the cart lines. The header class only holds bindable strings, and each of its
 * setters raises a property change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Checkout.ReviewOrder
{
    /// <summary>
    /// Bindable header for the review list, holding a title and display value for each total.
    /// Setters raise a change notification on every assignment, even when the value is the same.
    /// </summary>
    public class CheckoutSectionReviewOrderHeaderViewModel : MvxViewModel
    {
        private string subtotalTitle;
        private string subtotalValue;
        private string taxTitle;
        private string taxValue;
        private string shippingTitle;
        private string shippingValue;
        /// <summary>
        /// Stays null when the checkout has no promotions, because ReloadData assigns it only when
        /// at least one promotion exists.
        /// </summary>
        private List<PromotionCodeViewModel> promotionCodes;
        private string totalTitle;
        private string totalValue;
        /// <summary>
        /// Left null unless surcharges are enabled and a non-zero freight charge is present, so the
        /// view can hide that row.
        /// </summary>
        private string totalSurchargesTitle;
        private string totalSurchargesValue;

        public string SubtotalTitle
        {
            get => subtotalTitle;
            set
            {
                subtotalTitle = value;
                RaisePropertyChanged(() => SubtotalTitle);
            }
        }

        public string SubtotalValue
        {
            get => subtotalValue;
            set
            {
                subtotalValue = value;
                RaisePropertyChanged(() => SubtotalValue);
            }
        }

        public string TaxTitle
        {
            get => taxTitle;
            set
            {
                taxTitle = value;
                RaisePropertyChanged(() => TaxTitle);
            }
        }

        public string TaxValue
        {
            get => taxValue;
            set
            {
                taxValue = value;
                RaisePropertyChanged(() => TaxValue);
            }
        }

        public string ShippingTitle
        {
            get => shippingTitle;
            set
            {
                shippingTitle = value;
                RaisePropertyChanged(() => ShippingTitle);
            }
        }

        public string ShippingValue
        {
            get => shippingValue;
            set
            {
                shippingValue = value;
                RaisePropertyChanged(() => ShippingValue);
            }
        }

        public List<PromotionCodeViewModel> PromotionCodes
        {
            get => promotionCodes;
            set
            {
                promotionCodes = value;
                RaisePropertyChanged(() => PromotionCodes);
            }
        }

        public string TotalTitle
        {
            get => totalTitle;
            set
            {
                totalTitle = value;
                RaisePropertyChanged(() => TotalTitle);
            }
        }

        public string TotalValue
        {
            get => totalValue;
            set
            {
                totalValue = value;
                RaisePropertyChanged(() => TotalValue);
            }
        }

        public string TotalSurchargesTitle
        {
            get => totalSurchargesTitle;
            set
            {
                totalSurchargesTitle = value;
                RaisePropertyChanged(() => TotalSurchargesTitle);
            }
        }

        public string TotalSurchargesValue
        {
            get => totalSurchargesValue;
            set
            {
                totalSurchargesValue = value;
                RaisePropertyChanged(() => TotalSurchargesValue);
            }
        }
    }

    /// <summary>
    /// Review section of checkout. Each reload discards the previous header and groups and builds
    /// new ones from the current cart.
    /// </summary>
    public class CheckoutSectionReviewOrderViewModel : CheckoutSectionViewModel
    {
        /// <summary>
        /// Used only to build the pick-up location cell in the will-call branch.
        /// </summary>
        private readonly IMapService mapService;
        /// <summary>
        /// Supplies the fulfillment method, which chooses between the shipping and pick-up layouts,
        /// and the pick-up warehouse.
        /// </summary>
        private readonly ISessionService sessionService;

        /// <summary>
        /// Cached once in Initialize; when false, the shipping layout is always used, whatever the
        /// session says.
        /// </summary>
        private bool hasWillCall;
        /// <summary>
        /// Null until LoadSiteMessage completes, so the first builds show the message cell with no
        /// text.
        /// </summary>
        private string customMessage;
        /// <summary>
        /// Null until the first successful ReloadData, which is why ReloadLocalization checks it
        /// before writing titles.
        /// </summary>
        private CheckoutSectionReviewOrderHeaderViewModel headerViewModel;

        /// <summary>
        /// Most services go to the base class; only the map and session services are kept here.
        /// </summary>
        public CheckoutSectionReviewOrderViewModel(
            IAppConfigurationService appConfigurationService,
            ICartLineService cartLineService,
            IClientService clientService,
            IDeviceService deviceService,
            ILocalStorageService localStorageService,
            IMapService mapService,
            IMvxNavigationService navigationService,
            INetworkService networkService,
            IPlatformService platformService,
            ISessionService sessionService,
            ISettingsService settingsService,
            ITrackingService trackingService,
            IWebsiteService websiteService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService,
                networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.mapService = mapService;
            this.sessionService = sessionService;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Must be read before the first ReloadData, because the fulfillment branch in
            // ReloadData depends on it.
            hasWillCall = await appConfigurationService.HasWillCall();

            ReloadData();
            ReloadLocalization();

            // This section asks the user for nothing, so it counts as complete as soon as it has
            // loaded.
            IsRequiredDataEntered = true;
        }

        /// <summary>
        /// Because this is async void, customMessage may arrive after ReloadData has already built
        /// the summary, so the data is reloaded once it arrives.
        /// </summary>
        private async void LoadSiteMessage()
        {
            // With the flag off, customMessage stays null, and ReloadData adds no message cell
            // either.
            if (appConfigurationService.CustomPresentCustomMessageInChekoutOrderReview)
            {
                // The second argument is passed as the default value used with the site message
                // name.
                customMessage = await websiteService.GetSiteMessage(SiteMessageConstants.NameDefaultCustomMessageInChekoutOrderReview, SiteMessageConstants.DefaultValueCustomMessageInChekoutOrderReview);
                ReloadData();
            }
        }

        protected override async void ReloadLocalization()
        {
            // Before the first build there is no header to update; the ReloadData call below
            // creates one anyway.
            if (headerViewModel != null)
            {
                // A null CartLines yields a null count, which string.Format renders as empty text;
                // with 3 lines, the placeholder becomes 3.
                headerViewModel.SubtotalTitle = string.Format(LocalizationConstants.Keyword.SubtotalItems.Localized(), cart.CartLines?.Count);
                headerViewModel.TaxTitle = LocalizationConstants.Keyword.Tax.Localized();
                headerViewModel.ShippingTitle = LocalizationConstants.Keyword.Shipping.Localized();
                headerViewModel.TotalTitle = LocalizationConstants.Keyword.Total.Localized();
                headerViewModel.TotalSurchargesTitle = LocalizationConstants.Keyword.TotalSurcharges.Localized();
            }
            
            // Returns at its first await, so the ReloadData below runs before the message arrives;
            // the message's own reload follows later.
            LoadSiteMessage();
            ReloadData();
        }

        public override void ReloadData()
        {
            base.ReloadData();

            // With no cart, an alert is shown and Sections keeps whatever it held before.
            if (cart == null)
            {
                platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Checkout.Localized(), LocalizationConstants.Keyword.CartInvalid.Localized(), LocalizationConstants.Keyword.OK.Localized());
                return;
            }

            headerViewModel = new CheckoutSectionReviewOrderHeaderViewModel
            {
                SubtotalTitle = string.Format(LocalizationConstants.Keyword.SubtotalItems.Localized(), cart.CartLines?.Count),
                SubtotalValue = cart.OrderSubTotalDisplay,
                TaxTitle = LocalizationConstants.Keyword.Tax.Localized(),
                TaxValue = cart.TotalTaxDisplay,
                ShippingTitle = LocalizationConstants.Keyword.Shipping.Localized(),
                ShippingValue = cart.ShippingAndHandlingDisplay,
                TotalTitle = LocalizationConstants.Keyword.Total.Localized(),
                TotalValue = cart.OrderGrandTotalDisplay,
                TotalSurchargesTitle = LocalizationConstants.Keyword.TotalSurcharges.Localized()
            };

            // Both the configuration flag and the "totalFreightCharges" property key are required;
            // ContainsKey guards the indexer below.
            if (appConfigurationService.CustomDisplaySurcharges && cart.Properties.ContainsKey("totalFreightCharges"))
            {
                var freightCharges = cart.Properties["totalFreightCharges"];

                // Compares display text, so only the exact string "$0.00" suppresses the row; a
                // zero written any other way is still shown.
                if (freightCharges != "$0.00")
                {
                    headerViewModel.TotalSurchargesValue = freightCharges;
                }
            }

            // Null-conditional chain: a missing checkout view model, promotion or list makes the
            // lifted comparison false, so PromotionCodes stays null.
            if (checkoutViewModel?.Promotion?.Promotions?.Count > 0)
            {
                var promotionCodes = new List<PromotionCodeViewModel>();

                foreach (var campagin in checkoutViewModel.Promotion.Promotions)
                {
                    var name = string.Format(LocalizationConstants.Keyword.PromoName.Localized(), campagin.Name);
                    // The leading "- " shows the amount as a deduction; an AmountDisplay of
                    // "$5.00" becomes "- $5.00".
                    promotionCodes.Add(new PromotionCodeViewModel { Name = name, Value = $"- {campagin.AmountDisplay}" });
                }

                headerViewModel.PromotionCodes = promotionCodes;
            }

            // The billing group is always first; the other groups are appended in display order.
            MvxObservableCollection<CellGroupViewModel> sectionViewModels = new MvxObservableCollection<CellGroupViewModel>
            {
                new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.BillingAddress.Localized().ToUpper(),
                    Cells = new MvxObservableCollection<object>
                    {
                        new OptionalAddressViewModel
                        {
                            Address = cart.BillTo,
                            HasAction = false,
                            IsTitleHighlighted = true
                        }
                    }
                }
            };

            // The shipping layout is used when there is no session or fulfillment method, when the
            // method equals the Delivery description, or when will-call is off. The pick-up layout
            // is used only when a non-delivery method is set and will-call is enabled.
            if (sessionService.CurrentSession?.FulfillmentMethod == null || sessionService.CurrentSession.FulfillmentMethod.Equals(FulfillmentMethodType.Delivery.Description()) || !hasWillCall)
            {
                sectionViewModels.Add(new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.ShippingAddress.Localized().ToUpper(),
                    Cells = new MvxObservableCollection<object>
                    {
                        new OptionalAddressViewModel
                        {
                            Address = cart.ShipTo,
                            HasAction = false,
                            IsTitleHighlighted = true
                        }
                    }
                });

                sectionViewModels.Add(new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.ShippingMethod.Localized().ToUpper(),
                    Cells = new MvxObservableCollection<object>
                    {
                        new DefaultSubtitleCellViewModel
                        {
                            Title = LocalizationConstants.Keyword.Carrier.Localized(),
                            Value = cart.Carrier?.Description,
                            HasAction = false
                        },
                        new DefaultSubtitleCellViewModel
                        {
                            Title = LocalizationConstants.Keyword.Service.Localized(),
                            Value = cart.ShipVia?.Description,
                            HasAction = false
                        }
                    }
                });
                // A null or unparseable date leaves out the whole delivery date group; a parsed
                // value is converted to local time before formatting.
                if (DateTimeOffset.TryParse(cart.RequestedDeliveryDate, out var requestedDeliveryDate))
                {
                    sectionViewModels.Add(new CellGroupViewModel
                    {
                        GroupTitle = LocalizationConstants.Keyword.RequestDeliveryDate.Localized().ToUpper(),
                        Cells = new MvxObservableCollection<object>
                        {
                            new SimpleTextCellViewModel
                            {
                                Text =requestedDeliveryDate.ToLocalTime().ToString(CoreConstants.DateFormatString)
                            }
                        }
                    });
                }
            }
            else
            {
                // Takes the warehouse from the session; a null session passes a null warehouse to
                // the helper.
                var pickUpLocationViewModel = PickUpLocationAddressHelper.CreatePickUpLocationViewModel(platformService, mapService, sessionService.CurrentSession?.PickUpWarehouse, false, false);

                sectionViewModels.Add(new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.PickUpLocation.Localized().ToUpper(),
                    Cells = new MvxObservableCollection<object>
                    {
                        pickUpLocationViewModel
                    }
                });

                // Same rule as the delivery date: the group appears only when RequestedPickUpDate
                // parses.
                if (DateTimeOffset.TryParse(cart.RequestedPickUpDate, out var requestedPickUpDate))
                {
                    sectionViewModels.Add(new CellGroupViewModel
                    {
                        GroupTitle = LocalizationConstants.Keyword.RequestPickUpDate.Localized().ToUpper(),
                        Cells = new MvxObservableCollection<object>
                        {
                        new SimpleTextCellViewModel
                            {
                                Text = requestedPickUpDate.ToLocalTime().ToString(CoreConstants.DateFormatString)
                            }
                        }
                    });
                }
            }

            // Collected first so the payment group can hold the card, billing-address and PO cells
            // together; the group is added even when it ends up empty.
            var paymentCells = new MvxObservableCollection<object>();
            if (cart.PaymentMethod != null)
            {
                // The detailed card layout needs both a credit card method and card details; a
                // card method without details falls to the else branch and shows its description.
                if (cart.PaymentMethod.IsCreditCard && cart.PaymentOptions?.CreditCard != null)
                {
                    var nameOnCard = string.Empty;
                    if (!string.IsNullOrEmpty(cart.PaymentOptions?.CreditCard?.CardHolderName))
                    {
                        nameOnCard = cart.PaymentOptions.CreditCard.CardHolderName;
                    }
                    var cardEnd = string.Empty;
                    // Needs more than four characters; "12345678" gives "5678", but a number of
                    // exactly four characters shows no ending text.
                    if (!string.IsNullOrWhiteSpace(cart.PaymentOptions?.CreditCard?.CardNumber) && cart.PaymentOptions.CreditCard.CardNumber.Length > 4)
                    {
                        var lastFourDigits = cart.PaymentOptions.CreditCard.CardNumber.Substring(cart.PaymentOptions.CreditCard.CardNumber.Length - 4);
                        cardEnd = string.Format(LocalizationConstants.Keyword.CardEndingIn.Localized(), lastFourDigits);
                    }
                    // Missing month or year leaves empty parts, so with neither present the text
                    // is just "/".
                    var expirationDate = $"{cart.PaymentOptions?.CreditCard?.ExpirationMonth}/{cart.PaymentOptions?.CreditCard?.ExpirationYear}";
                    var cardExpiry = string.Format(LocalizationConstants.Keyword.CardExpires.Localized(), expirationDate);

                    paymentCells.Add(new ThreeLinesSubtitleCellViewModel
                    {
                        SubtitleViewModel = new DefaultSubtitleCellViewModel
                        {
                            Title = LocalizationConstants.Keyword.PaymentMethod.Localized(),
                            Value = LocalizationConstants.Keyword.CreditCard.Localized(),
                            HasAction = false
                        },
                        ThreeLinesViewModel = new ThreeLinesCellViewModel
                        {
                            FirstLineValue = nameOnCard,
                            SecondLineValue = cardEnd,
                            ThirdLineValue = cardExpiry
                        }
                    });
                    // The card address block is shown only when the bill-to has no Id.
                    if (string.IsNullOrEmpty(cart.BillTo?.Id))
                    {
                        var creditCardAddressCompanyName = cart.BillTo?.CompanyName;
                        var creditCardAddressFirstLine = cart.BillTo?.Address1;
                        var creditCardAddressSecondLine = cart.BillTo?.Address2;
                        var creditCardAddressThirdLineMarked = $"{cart.BillTo?.City}, {cart.BillTo?.State?.Abbreviation}";
                        if (!string.IsNullOrWhiteSpace(cart.BillTo?.Phone))
                        {
                            creditCardAddressThirdLineMarked = $"{creditCardAddressThirdLineMarked} {cart.BillTo?.Phone}";
                        }
                        var creditCardAddressThirdLineMarkedEmpty = string.Empty;
                        // Compacts the address: with Address2 blank, the "City, ST phone" line
                        // moves up to the second line and the third line stays empty; otherwise it
                        // stays on the third line.
                        if (string.IsNullOrWhiteSpace(creditCardAddressSecondLine))
                        {
                            creditCardAddressSecondLine = creditCardAddressThirdLineMarked;
                        }
                        else
                        {
                            creditCardAddressThirdLineMarkedEmpty = creditCardAddressThirdLineMarked;
                        }

                        paymentCells.Add(new ThreeLinesSubtitleCellViewModel
                        {
                            SubtitleViewModel = new DefaultSubtitleCellViewModel
                            {
                                Title = LocalizationConstants.Keyword.CreditCardAddress.Localized(),
                                Value = creditCardAddressCompanyName,
                                HasAction = false
                            },
                            ThreeLinesViewModel = new ThreeLinesCellViewModel
                            {
                                FirstLineValue = creditCardAddressFirstLine,
                                SecondLineValue = creditCardAddressSecondLine,
                                ThirdLineValue = creditCardAddressThirdLineMarkedEmpty
                            }
                        });
                    }
                }
                else
                {
                    paymentCells.Add(new DefaultSubtitleCellViewModel
                    {
                        Title = LocalizationConstants.Keyword.PaymentMethod.Localized(),
                        Value = cart.PaymentMethod?.Description,
                        HasAction = false
                    });
                }
            }

            // The PO number is listed under payment details whatever the payment method is, or
            // even when there is none.
            if (!string.IsNullOrEmpty(cart.PoNumber))
            {
                paymentCells.Add(new DefaultSubtitleCellViewModel
                {
                    Title = LocalizationConstants.Keyword.PONumberSign.Localized(),
                    Value = cart.PoNumber,
                    HasAction = false
                });
            }

            sectionViewModels.Add(new CellGroupViewModel
            {
                GroupTitle = LocalizationConstants.Keyword.PaymentDetails.Localized().ToUpper(),
                Cells = paymentCells
            });

            // Whitespace-only notes are treated as absent.
            if (!string.IsNullOrWhiteSpace(cart.Notes))
            {
                sectionViewModels.Add(new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.OrderNotes.Localized().ToUpper(),
                    Cells = new MvxObservableCollection<object>
                        {
                            new SimpleTextCellViewModel
                            {
                                Text = cart.Notes
                            }
                        }
                });
            }

            // Overwrites UnitOfMeasureDisplay on the cart line objects themselves, so the change
            // outlasts this view.
            if (appConfigurationService.CustomUseRealtimePricingForUnitOfMeasure)
            {
                foreach (var cartLine in cart.CartLines)
                {
                    cartLine.UnitOfMeasureDisplay = cartLine.Pricing.UnitOfMeasure;
                }
            }

            var summaryGroup = new CellGroupViewModel
            {
                GroupTitle = string.Format(LocalizationConstants.Keyword.OrderSummaryItems.Localized(), cart.CartLines?.Count),
                Cells = new MvxObservableCollection<object>(cart.CartLines?.Cast<object>() ?? Enumerable.Empty<object>())
            };

            if (appConfigurationService.CustomPresentCustomMessageInChekoutOrderReview)
            {
                // Added while the flag is on even if the message has not arrived yet; the reload
                // in LoadSiteMessage then replaces it with the fetched text.
                summaryGroup.Cells.Add(new SimpleTextCellViewModel { ShouldAddTopPadding = true, Text = customMessage});
            }

            sectionViewModels.Add(summaryGroup);

            var viewModel = new ListViewGroupViewModel
            {
                HeaderViewModel = headerViewModel,
                SectionViewModels = sectionViewModels
            };
            // Header and groups are published together by a single assignment, so the view never
            // sees a mix of old and new groups.
            Sections = viewModel;
            ShouldReload = true;
            shouldReload = false;
        }
    }
}
