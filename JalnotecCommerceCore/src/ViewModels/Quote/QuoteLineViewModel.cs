/*
 * Backs one line of a quote for display and editing. Assigning QuoteLine, either from Prepare or
 * after the pricing screen returns, fills the product number, price, extended price, discount and
 * unit-of-measure texts and rebuilds a price-break table held in a QuoteLinePricingViewModel.
 * QuoteStatus and QuoteId are never set inside this class; together with the salesperson flag that
 * Prepare reads from the current session, they decide the quoted-pricing label and which items the
 * line's tool menu offers. Quantity edits are parsed in InitiateChangeInQuantity, and accepted
 * values are written onto the model and reported through QuoteLineUpdateHandler, which leaves
 * saving to whoever subscribes. The add-to-list, add-to-cart and line-note commands are supplied
 * by the owner.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    public class QuoteLineViewModel : ViewModelBase<API.Models.QuoteLine>
    {
        private readonly IQuoteLineService quoteLineService;
        private bool isSalePerson;
        /// <summary>
        /// Raised with the changed QuoteLine as sender and null event args each time a new quantity
        /// is accepted, including zero after the user confirms removal.
        /// </summary>
        public event EventHandler QuoteLineUpdateHandler;

        /// <summary>
        /// Holds the price-break rows built by the QuoteLine setter, and ViewQuotePrice asks it to
        /// display them. A new instance replaces it only when the assigned line has Pricing;
        /// otherwise the previous one stays.
        /// </summary>
        private QuoteLinePricingViewModel quoteLinePricingViewModel;

        private QuoteLinePricingViewModel QuoteLinePricingViewModel
        {
            get => quoteLinePricingViewModel;
            set
            {
                quoteLinePricingViewModel = value;
                RaisePropertyChanged(() => QuoteLinePricingViewModel);
            }
        }

        private API.Models.QuoteLine quoteLine;

        public API.Models.QuoteLine QuoteLine
        {
            get => quoteLine;
            set
            {
                quoteLine = value;

                ProductNumber = quoteLine.GetProductNumber(appConfigurationService.CustomUseProductCodeForProductNumber);
                RaisePropertyChanged(() => QuoteLine);
                if (quoteLine != null)
                {
                    // Lines that require a quote show the localized requires-quote keyword instead
                    // of a price.
                    PriceValueText = quoteLine != null && quoteLine.QuoteRequired
                        ? LocalizationConstants.Keyword.RequiresQuote.Localized()
                        : quoteLine.Pricing.GetPriceValue();
                    // Falls back to an empty string when no pricing came with the line.
                    ExtendedPriceValueText = quoteLine != null && quoteLine.Pricing != null
                        ? quoteLine.Pricing.ExtendedUnitNetPriceDisplay
                        : string.Empty;
                    DiscountValueText = quoteLine.Pricing.GetDiscountValue();
                    // Uses the display value only when the description is null, empty or
                    // whitespace.
                    var unitOfMeasureDescription = !string.IsNullOrWhiteSpace(quoteLine.UnitOfMeasureDescription)
                        ? quoteLine.UnitOfMeasureDescription
                        : quoteLine.UnitOfMeasureDisplay;
                    SelectedUnitOfMeasureValueText = quoteLine.Pricing.GetUnitOfMeasure(
                        appConfigurationService.CustomUseRealtimePricingForUnitOfMeasure,
                        unitOfMeasureDescription);
                    // Resets the label to its default text. A Pending or Approved QuoteStatus set
                    // later replaces it with the first quoted price, so reassigning QuoteLine
                    // after QuoteStatus, as Quote does after the pricing screen, brings the
                    // default back until QuoteStatus is set again.
                    ViewQuotedPricingLabel = LocalizationConstants.Keyword.ViewQuotedPricing.Localized();
                    // Editing is allowed only for non-promotion items outside a job quote.
                    // IsJobQuote must be set before QuoteLine for it to count here, because
                    // changing IsJobQuote later does not recompute this.
                    IsEnableEditQuantity = !quoteLine.IsPromotionItem && !IsJobQuote;

                    if (quoteLine.Pricing != null)
                    {
                        // Resolved through the IoC container so that its dependencies are
                        // injected.
                        QuoteLinePricingViewModel = Mvx.IoCProvider.IoCConstruct<QuoteLinePricingViewModel>();
                        QuoteLinePricingViewModel.Pricing = new List<QuoteLinePricingCellViewModel>();
                        if (quoteLine.Pricing.UnitListBreakPrices != null)
                        {
                            // Each break becomes a row whose quantity range ends where the next
                            // break starts. For example, breaks at 1, 10 and 50 give the rows "1 -
                            // 10", "10 - 50" and, for the last one, "50+", unless the RFQ data
                            // supplies an end quantity.
                            for (int i = 0; i < quoteLine.Pricing.UnitListBreakPrices.Count; i++)
                            {

                                var cell = new QuoteLinePricingCellViewModel
                                {
                                    Qty = quoteLine.Pricing.UnitListBreakPrices[i].BreakQtyDisplay,
                                    Price = quoteLine.Pricing.UnitListBreakPrices[i].BreakPriceDisplay
                                };
                                if (i < quoteLine.Pricing.UnitListBreakPrices.Count - 1)
                                {
                                    cell.Qty += " - " + quoteLine.Pricing.UnitListBreakPrices[i + 1].BreakQtyDisplay;
                                }
                                else
                                {
                                    // The last row uses the RFQ price break at the same index when
                                    // one exists and has a positive end quantity, rounded to a
                                    // whole number, for example "50 - 100". Otherwise the row is
                                    // left open-ended with "+".
                                    if ((quoteLine?.PricingRfq?.PriceBreaks != null && quoteLine?.PricingRfq?.PriceBreaks.Count > i ) && quoteLine.PricingRfq.PriceBreaks[i].EndQty > 0)
                                    {
                                        cell.Qty = string.Format("{0} - {1}", cell.Qty, decimal.Round(quoteLine.PricingRfq.PriceBreaks[i].EndQty.Value));
                                    }
                                    else
                                    {
                                        cell.Qty += "+";
                                    }
                                }
                                QuoteLinePricingViewModel.Pricing.Add(cell);
                            }
                        }
                    }

                    // The item menu button appears only after a non-null line has been assigned.
                    ShowItemMenuButton = true;
                }
            }
        }

        private string productNumber;
        public string ProductNumber
        {
            get => productNumber;
            set
            {
                productNumber = value;
                RaisePropertyChanged(() => ProductNumber);
            }
        }

        private string priceValueText;
        public string PriceValueText
        {
            get => priceValueText;
            set
            {
                priceValueText = value;
                RaisePropertyChanged(() => PriceValueText);
            }
        }

        private string extendedPriceValueText;
        public string ExtendedPriceValueText
        {
            get => extendedPriceValueText;
            set
            {
                extendedPriceValueText = value;
                RaisePropertyChanged(() => ExtendedPriceValueText);
            }
        }

        private string selectedUnitOfMeasureValueText;
        public string SelectedUnitOfMeasureValueText
        {
            get => selectedUnitOfMeasureValueText;
            set
            {
                selectedUnitOfMeasureValueText = value;
                RaisePropertyChanged(() => SelectedUnitOfMeasureValueText);
            }
        }

        private string discountValueText;
        public string DiscountValueText
        {
            get => discountValueText;
            set
            {
                discountValueText = value;
                RaisePropertyChanged(() => DiscountValueText);
            }
        }

        private bool isEnableEditQuantity;
        public bool IsEnableEditQuantity
        {
            get => isEnableEditQuantity;
            set
            {
                isEnableEditQuantity = value;
                RaisePropertyChanged(() => IsEnableEditQuantity);
            }
        }

        private bool isJobQuote;
        public bool IsJobQuote
        {
            get => isJobQuote;
            set
            {
                isJobQuote = value;
                RaisePropertyChanged(() => IsJobQuote);
            }
        }

        public string quoteStatus;
        public string QuoteStatus
        {
            get => quoteStatus;
            set
            {
                quoteStatus = value;
                RaisePropertyChanged(() => QuoteStatus);
                // Pending and Approved show the first quoted price after a fixed "1+" prefix and
                // spacing, and every other status shows the localized link text. The value must be
                // non-null, because Equals is called on it.
                if (value.Equals(API.Models.QuoteStatus.Pending.ToString()) || value.Equals(API.Models.QuoteStatus.Approved.ToString()))
                {
                    // Takes PriceDispaly from the first RFQ price break, and falls back to
                    // CustomerPriceDisplay when there are no breaks or that text is null or empty.
                    // With no line or no RFQ data the price is null, and the label is just the
                    // prefix.
                    var price = (QuoteLine?.PricingRfq?.PriceBreaks == null || QuoteLine?.PricingRfq?.PriceBreaks.Count == 0 || string.IsNullOrEmpty(QuoteLine?.PricingRfq?.PriceBreaks[0].PriceDispaly)) ? QuoteLine?.PricingRfq?.CustomerPriceDisplay : QuoteLine?.PricingRfq?.PriceBreaks[0].PriceDispaly;
                    ViewQuotedPricingLabel = "1+         " + price;
                }
                else
                {
                    ViewQuotedPricingLabel = LocalizationConstants.Keyword.ViewQuotedPricing.Localized();
                }
            }
        }

        public string quoteId;
        public string QuoteId
        {
            get => quoteId;
            set
            {
                quoteId = value;
                RaisePropertyChanged(() => QuoteId);
            }
        }


        private string viewQuotedPricingLabel;
        public string ViewQuotedPricingLabel
        {
            get => viewQuotedPricingLabel;
            set
            {
                viewQuotedPricingLabel = value;
                RaisePropertyChanged(() => ViewQuotedPricingLabel);
            }
        }

        private MvxAsyncCommand viewQuotedPricingCommand;
        /// <summary>
        /// Created on first access and cached after that.
        /// </summary>
        public MvxAsyncCommand ViewQuotedPricingCommand => viewQuotedPricingCommand ??= new MvxAsyncCommand(ViewQuotePrice);

        private bool showItemMenuButton;
        public bool ShowItemMenuButton
        {
            get => showItemMenuButton;
            set
            {
                showItemMenuButton = value;
                RaisePropertyChanged(() => ShowItemMenuButton);
            }
        }

        public string MyPartNumberTitle => LocalizationConstants.Keyword.MyPartNumberSign.Localized() + " :";
        public string MFGNumberTitle => LocalizationConstants.Keyword.MFGNumberSign.Localized() + " :";
        public string QTYTitle => LocalizationConstants.Keyword.QTYTitle.Localized();
        public string SubtotalTitle => LocalizationConstants.Keyword.Subtotal.Localized();
        public string LineNodesTitle => LocalizationConstants.Keyword.LineNotes.Localized();
        public string UoMTitle => LocalizationConstants.Keyword.UnitOfMeasure.Localized();
        public string QuotedPricingTitle => LocalizationConstants.Keyword.QuotedPricing.Localized();

        /// <summary>
        /// This command and the add-to-cart and line-note commands are assigned by the owner. This
        /// class never creates or executes them, and each one is typed to take a
        /// QuoteLineViewModel.
        /// </summary>
        private MvxAsyncCommand<QuoteLineViewModel> addToListCommand;
        public MvxAsyncCommand<QuoteLineViewModel> AddToListCommand
        {
            get => addToListCommand;
            set
            {
                addToListCommand = value;
                RaisePropertyChanged(() => AddToListCommand);
            }
        }

        private MvxAsyncCommand<QuoteLineViewModel> addToCartCommand;
        public MvxAsyncCommand<QuoteLineViewModel> AddToCartCommand
        {
            get => addToCartCommand;
            set
            {
                addToCartCommand = value;
                RaisePropertyChanged(() => AddToCartCommand);
            }
        }

        private MvxAsyncCommand<QuoteLineViewModel> addLineNotesCommand;
        public MvxAsyncCommand<QuoteLineViewModel> AddLineNoteCommand
        {
            get => addLineNotesCommand;
            set
            {
                addLineNotesCommand = value;
                RaisePropertyChanged(() => AddLineNoteCommand);
            }
        }

        private MvxCommand<object> quoteLineAction;
        /// <summary>
        /// The command parameter is passed on as the sender that the platform tool menu is
        /// displayed against.
        /// </summary>
        public MvxCommand<object> QuoteLineAction => quoteLineAction ??= new MvxCommand<object>(DisplayQuoteLineAction);


        private ISessionService sessionService;

        /// <summary>
        /// Only the session and quote-line services are kept here; the rest go to the base class.
        /// </summary>
        public QuoteLineViewModel(IPlatformService platformService
            , IWebsiteService websiteService
            , IAppConfigurationService appConfigurationService
            , ITrackingService trackingService
            , IClientService clientService
            , ISessionService sessionService
            , IDeviceService deviceService
            , INetworkService networkService
            , IMvxNavigationService navigationService
            , ICartLineService cartLineService
            , ILocalStorageService localStorageService
            , ISettingsService settingsService,
            IQuoteLineService quoteLineService)
        : base(websiteService, appConfigurationService, trackingService, clientService,
                deviceService, networkService, platformService, navigationService,
                cartLineService, localStorageService, settingsService)
        {
            this.sessionService = sessionService;
            this.quoteLineService = quoteLineService;
        }


        /// <summary>
        /// QuoteLine is assigned first, so the display texts are filled at once. isSalePerson is
        /// set only after the session lookup completes, and because the method is async void
        /// nothing can await it, so a menu opened before then sees false.
        /// </summary>
        public override async void Prepare(API.Models.QuoteLine parameter)
        {
            QuoteLine = parameter;
            var session = await sessionService.GetCurrentSession();
            // A missing session counts as not a salesperson.
            this.isSalePerson = session != null && session.IsSalesPerson;
        }


        #region Line menu

        /// <summary>
        /// Builds a new menu each time it opens. Salespeople get a Quote item for Pending, Approved
        /// or Submitted quotes, and every user gets Line Notes.
        /// </summary>
        private void DisplayQuoteLineAction(object sender)
        {
            var menu = new ToolMenu
            {
                Items = new List<IToolMenuItem>()
            };

            if (isSalePerson)
            {
                // QuoteStatus must be set before a salesperson opens the menu, because Equals is
                // called on it.
                if (QuoteStatus.Equals(API.Models.QuoteStatus.Pending.ToString()) || QuoteStatus.Equals(API.Models.QuoteStatus.Approved.ToString()) || QuoteStatus.Equals(API.Models.QuoteStatus.Submitted.ToString()))
                {
                    menu.Items.Add(new ToolMenuItem
                    {
                        Title = LocalizationConstants.Keyword.Quote.Localized(),
                        IsSelected = false,
                        Action = Quote
                    });
                }
            }

            menu.Items.Add(new ToolMenuItem
            {
                Title = LocalizationConstants.Keyword.LineNotes.Localized(),
                IsSelected = false,
                Action = ViewLineNotes
            });

            if (menu != null)
            {
                platformService.DisplayToolMenu(menu, sender);
            }
        }

        /// <summary>
        /// Opens the quote pricing screen with this line and waits for its result. Unless the
        /// screen returns nothing or was cancelled, the line is fetched again from the service and
        /// reassigned, which rebuilds all display texts and the price-break table.
        /// </summary>
        private async void Quote()
        {
            var quoteParameter = new QuotePricingParameters()
            {
                QuoteId = QuoteId,
                QuoteLine = this.QuoteLine
            };

            var result = await navigationService.Navigate<QuotePricingViewModel, QuotePricingParameters, QuotePricingResults>(quoteParameter);
            if (result != null && result.IsCancel == false)
            {
                var quoteLine = await quoteLineService.GetQuoteLine(QuoteId, this.QuoteLine.Id.ToString());
                QuoteLine = quoteLine;
            }
        }

        private void ViewLineNotes()
        {

            var quoteLineParameters = new QuoteLineNotesParameter
            {
                QuoteId = QuoteId,
                IsCanEdit = !isSalePerson && API.Models.QuoteStatus.Draft.ToString().Equals(QuoteStatus),
                QuoteLine = QuoteLine
            };

            // The navigation task is not awaited, so this returns without waiting for the notes
            // screen.
            this.navigationService.Navigate<QuoteLineNotesViewModel, QuoteLineNotesParameter>(quoteLineParameters);
        }

        #endregion

        #region quote pricing view

        private async Task ViewQuotePrice()
        {
            // Does nothing until a line with Pricing has been assigned, because the pricing view
            // model is created only then. The view model passes itself as the argument.
            this.QuoteLinePricingViewModel?.DisplayQuotePricing(QuoteLinePricingViewModel);
        }

        #endregion

        #region Handle quote request

        /// <summary>
        /// Empty or unparseable text raises a change notification for QuoteLine, so that bound
        /// views show the stored quantity again. Zero asks for confirmation, an unchanged value
        /// does nothing, and any other value, including a negative one, is stored and reported.
        /// Parsing uses the current culture's number format.
        /// </summary>
        public void InitiateChangeInQuantity(string newQuantityString)
        {
            decimal newQuantity;
            if (string.IsNullOrWhiteSpace(newQuantityString) || !decimal.TryParse(newQuantityString, out newQuantity))
            {
                RaisePropertyChanged(() => QuoteLine);
                return;
            }

            if (newQuantity == decimal.Zero)
            {
                // The alert is not awaited, so this returns before the user answers, and the
                // quantity stays as it was unless OK is chosen.
                DisplayChangeQuantityToZeroAlert();
                return;
            }
            if (QuoteLine.QtyOrdered == newQuantity)
            {
                return;
            }
            QuoteLine.QtyOrdered = newQuantity;
            QuoteLineUpdateHandler?.Invoke(QuoteLine, null);
        }

        /// <summary>
        /// On OK the quantity becomes zero and is reported like any other change, which leaves
        /// removal to the handler. On Cancel, bound views are refreshed so the field shows the old
        /// quantity again. Any other response changes nothing.
        /// </summary>
        private async Task DisplayChangeQuantityToZeroAlert()
        {
            var userResponse = await platformService.DisplayAlertAsync(LocalizationConstants.Keyword.RemoveItem.Localized(), LocalizationConstants.Keyword.RemoveItemInfoMessage.Localized(), LocalizationConstants.Keyword.OK.Localized(), LocalizationConstants.Keyword.Cancel.Localized());
            if (userResponse == AlertAction.Ok)
            {
                QuoteLine.QtyOrdered = 0;
                QuoteLineUpdateHandler?.Invoke(QuoteLine, null);
            }
            else if (userResponse == AlertAction.Cancel)
            {
                RaisePropertyChanged(() => QuoteLine);
            }
        }
        #endregion
    }
}
