/*
 * Lets a sales representative edit the price breaks of one quote line and send them to the server.
 * Prepare takes the quote id and line, and Initialize builds the three fixed rows (line, reference
 * prices, footer) before the break rows. Every change to the break list goes through
 * UpdateLastPriceBreak and then ReloadSections, which builds a whole new grouped list rather than
 * editing the shown one. Save checks the rows top to bottom, checks the network, and sends a copy
 * of the line with the rows turned into breaks. On success it sets a navigation flag and closes
 * with IsCancel false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    /// <summary>
    /// A sales representative's price breaks for one quote line: the line, its reference prices,
    /// one editable row per break and a footer to add a break or go back to the saved ones. Each
    /// break runs from its start quantity to the one before the next break's start; the last runs
    /// to Max.
    /// </summary>
    public class QuotePricingViewModel : ViewModelBase<QuotePricingParameters, QuotePricingResults>
    {
        private readonly IQuoteLineService quoteLineService;
        /// <summary>
        /// Save writes a reload flag into this shared state under
        /// CoreConstants.QuoteDetailsShouldReloadKey.
        /// </summary>
        private readonly INavigationState navigationState;

        /// <summary>
        /// Set in Prepare and only passed on to UpdateQuoteLine.
        /// </summary>
        private string quoteId;
        private QuoteLine quoteLine;
        private QuotePricingQuoteLineViewModel quoteLineViewModel;
        private QuoteLinePricingItemPricesViewModel itemPricesViewModel;
        private QuoteLinePricingFooterViewModel footerViewModel;
        /// <summary>
        /// The editable break rows in display order. ReloadSections copies this list into a new
        /// collection, so adding or removing rows shows only after ReloadSections runs.
        /// </summary>
        private List<QuoteLinePricingPriceBreakItemViewModel> priceBreakViewModels;
        private ListViewGroupViewModel sections;
        private string saveButtonText;
        private MvxAsyncCommand saveCommand;
        private MvxAsyncCommand<QuoteLinePricingPriceBreakItemViewModel> deletePriceBreakItemCommand;

        public QuoteLine QuoteLine
        {
            get => quoteLine;
            set
            {
                quoteLine = value;
                RaisePropertyChanged(() => QuoteLine);
            }
        }

        public ListViewGroupViewModel Sections
        {
            get => sections;
            set
            {
                sections = value;
                RaisePropertyChanged(() => Sections);
            }
        }

        public string SaveButtonText
        {
            get => saveButtonText;
            set
            {
                saveButtonText = value;
                RaisePropertyChanged(() => SaveButtonText);
            }
        }

        /// <summary>
        /// Created on first read and reused after that.
        /// </summary>
        public MvxAsyncCommand SaveCommand => saveCommand = saveCommand ?? new MvxAsyncCommand(Save);

        /// <summary>
        /// Given to every break row, which passes itself when its delete button is tapped.
        /// </summary>
        public MvxAsyncCommand<QuoteLinePricingPriceBreakItemViewModel> DeletePriceBreakItemCommand =>
            deletePriceBreakItemCommand = deletePriceBreakItemCommand ?? new MvxAsyncCommand<QuoteLinePricingPriceBreakItemViewModel>(DeletePriceBreak);

        public QuotePricingViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService,
            ITrackingService trackingService, IClientService clientService, IDeviceService deviceService,
            INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService,
            ICartLineService cartLineService, ILocalStorageService localStorageService, ISettingsService settingsService,
            IQuoteLineService quoteLineService, INavigationState navigationState)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService,
                platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.quoteLineService = quoteLineService;
            this.navigationState = navigationState;
        }

        /// <summary>
        /// Runs before Initialize, so QuoteLine is already set when the rows are built. A null
        /// parameter leaves both quoteId and QuoteLine null.
        /// </summary>
        public override void Prepare(QuotePricingParameters parameter)
        {
            quoteId = parameter?.QuoteId;
            QuoteLine = parameter?.QuoteLine;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Setting QuoteLine in the initializer also fills the row's quantity and unit texts.
            quoteLineViewModel = new QuotePricingQuoteLineViewModel
            {
                QuoteLine = QuoteLine,
                ProductNumber = QuoteLine.GetProductNumber(appConfigurationService.CustomUseProductCodeForProductNumber)
            };

            // When the line has no PricingRfq, every reference price stays null.
            var pricingRfq = QuoteLine?.PricingRfq;
            itemPricesViewModel = new QuoteLinePricingItemPricesViewModel
            {
                UnitCostDisplay = pricingRfq?.UnitCostDisplay,
                ListPriceDisplay = pricingRfq?.ListPriceDisplay,
                CustomerPriceDisplay = pricingRfq?.CustomerPriceDisplay,
                MinimumPriceDisplay = pricingRfq?.MinimumPriceDisplay
            };

            // Reset reuses ResetPriceBreaks, so it drops the rows typed so far and rebuilds them
            // from QuoteLine, which Save never changes.
            footerViewModel = new QuoteLinePricingFooterViewModel
            {
                AddPriceBreakCommand = new MvxCommand(AddPriceBreak),
                ResetCommand = new MvxCommand(ResetPriceBreaks),
                AddPriceBreakEnabled = true
            };

            ReloadLocalization();
            // This runs last because it calls ReloadSections, which puts the three row models
            // built above into the list.
            ResetPriceBreaks();
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            Title = LocalizationConstants.Keyword.QuotedPricing.Localized();
            CancelButtonText = LocalizationConstants.Keyword.Cancel.Localized();
            SaveButtonText = LocalizationConstants.Keyword.Save.Localized();
        }

        /// <summary>
        /// Closes without saving; the line keeps the breaks it had.
        /// </summary>
        protected override void Cancel()
        {
            navigationService.Close(this, new QuotePricingResults { IsCancel = true });
        }

        /// <summary>
        /// All groups are untitled, so the list shows no header rows: the line, its prices, the
        /// breaks, then the footer.
        /// </summary>
        private void ReloadSections()
        {
            Sections = new ListViewGroupViewModel
            {
                SectionViewModels = new MvxObservableCollection<CellGroupViewModel>
                {
                    new CellGroupViewModel { Cells = new MvxObservableCollection<object> { quoteLineViewModel } },
                    new CellGroupViewModel { Cells = new MvxObservableCollection<object> { itemPricesViewModel } },
                    new CellGroupViewModel { Cells = new MvxObservableCollection<object>(priceBreakViewModels) },
                    new CellGroupViewModel { Cells = new MvxObservableCollection<object> { footerViewModel } }
                }
            };
        }

        /// <summary>
        /// Rebuilds the rows from the saved breaks, lowest start first. A line with no breaks gets
        /// one row from a quantity of 1 to Max, with no price yet.
        /// </summary>
        private void ResetPriceBreaks()
        {
            // Null entries are dropped, and a break with no StartQty sorts as 0, ahead of all the
            // others.
            var savedBreaks = QuoteLine?.PricingRfq?.PriceBreaks?
                .Where(o => o != null)
                .OrderBy(o => o.StartQty ?? 0)
                .ToList();

            // For example, saved breaks starting at 10 and at 1 become rows 1 then 10. The default
            // row passes EndQty 0, the same value UpdateLastPriceBreak gives it as the last row.
            priceBreakViewModels = savedBreaks != null && savedBreaks.Count > 0
                ? savedBreaks.Select(o => CreatePriceBreakViewModel(o.StartQty, o.EndQty, o.Price)).ToList()
                : new List<QuoteLinePricingPriceBreakItemViewModel> { CreatePriceBreakViewModel(1, 0, null) };

            UpdateLastPriceBreak();
            ReloadSections();
        }

        /// <summary>
        /// The new break goes last and runs to Max, so the break before it now needs an end
        /// quantity.
        /// </summary>
        private void AddPriceBreak()
        {
            var lastPriceBreak = priceBreakViewModels.LastOrDefault();
            // An EndQty of 0 marks the old last row as running to Max. Setting it to null leaves
            // an empty end field for the user, and validation refuses that field until it is
            // filled.
            if (lastPriceBreak != null && lastPriceBreak.EndQty == decimal.Zero)
            {
                lastPriceBreak.EndQty = null;
            }

            // StartQty is left empty for the user to type in.
            var newPriceBreak = CreatePriceBreakViewModel(null, 0, null);
            newPriceBreak.ShouldFocusOnQuantity = true;
            priceBreakViewModels.Add(newPriceBreak);

            UpdateLastPriceBreak();
            ReloadSections();
        }

        private async Task DeletePriceBreak(QuoteLinePricingPriceBreakItemViewModel priceBreak)
        {
            // Remove returns false for a row that is not in the list, so a tap from a stale row
            // changes nothing.
            if (priceBreak == null || !priceBreakViewModels.Remove(priceBreak))
            {
                return;
            }

            // When the deleted row was the last one, the new last row gets EndQty 0 and a locked
            // end field. Deleting the only row leaves no break rows in the list.
            UpdateLastPriceBreak();
            ReloadSections();
        }

        /// <summary>
        /// Only the last break runs to Max; the end quantity of every other break is typed in.
        /// </summary>
        private void UpdateLastPriceBreak()
        {
            // Also unlocks the end field of the row that was last before an add, so the user can
            // type its end.
            for (var i = 0; i < priceBreakViewModels.Count; i++)
            {
                var isLast = i == priceBreakViewModels.Count - 1;
                if (isLast)
                {
                    // Zero stands for Max, here and in the breaks Save sends.
                    priceBreakViewModels[i].EndQty = decimal.Zero;
                }

                priceBreakViewModels[i].EndQtyEnabled = !isLast;
            }
        }

        private QuoteLinePricingPriceBreakItemViewModel CreatePriceBreakViewModel(decimal? startQty, decimal? endQty, decimal? price)
        {
            return new QuoteLinePricingPriceBreakItemViewModel
            {
                StartQty = startQty,
                EndQty = endQty,
                Price = price,
                DeletePriceBreakItemCommand = DeletePriceBreakItemCommand
            };
        }

        /// <summary>
        /// The first break must start at 1 and each next one right after the previous end. Every
        /// price must be above zero and at least the line's minimum price. The first problem found
        /// marks its row and is shown in an alert.
        /// </summary>
        private bool ValidatePriceBreaks()
        {
            // A line with no minimum uses 0, so only the above-zero check applies.
            var minimumPrice = QuoteLine?.PricingRfq?.MinimumPriceAllowed ?? decimal.Zero;
            foreach (var priceBreak in priceBreakViewModels)
            {
                // Clears the marks left by an earlier attempt before checking again.
                priceBreak.QuantityIsValid = true;
            }

            // For example, rows 1–9, 10–24 and 25–Max pass the range checks, because 10 = 9 + 1
            // and 25 = 24 + 1. A second row starting at 11 fails with QtyRangeInvalid.
            for (var i = 0; i < priceBreakViewModels.Count; i++)
            {
                var priceBreak = priceBreakViewModels[i];
                var isLast = i == priceBreakViewModels.Count - 1;
                string errorMessage = null;

                // The checks form one else-if chain, so each row reports only its first problem.
                // The order is: start, then its link to the previous end, then its own end, then
                // price. The end checks are skipped on the last row, whose end is Max.
                if (!priceBreak.StartQty.HasValue)
                {
                    errorMessage = LocalizationConstants.Keyword.StartQtyRequired.Localized();
                }
                else if (priceBreak.StartQty.Value <= decimal.Zero || (i == 0 && priceBreak.StartQty.Value != decimal.One))
                {
                    errorMessage = LocalizationConstants.Keyword.StartQtyInvalid.Localized();
                }
                else if (i > 0 && priceBreak.StartQty.Value != priceBreakViewModels[i - 1].EndQty + 1)
                {
                    errorMessage = LocalizationConstants.Keyword.QtyRangeInvalid.Localized();
                }
                else if (!isLast && !priceBreak.EndQty.HasValue)
                {
                    errorMessage = LocalizationConstants.Keyword.EndQtyRequired.Localized();
                }
                else if (!isLast && priceBreak.EndQty.Value <= decimal.Zero)
                {
                    errorMessage = LocalizationConstants.Keyword.EndQtyInvalid.Localized();
                }
                else if (!isLast && priceBreak.EndQty.Value < priceBreak.StartQty.Value)
                {
                    errorMessage = LocalizationConstants.Keyword.QtyRangeInvalid.Localized();
                }
                else if (!priceBreak.Price.HasValue)
                {
                    errorMessage = LocalizationConstants.Keyword.PriceRequired.Localized();
                }
                else if (priceBreak.Price.Value <= decimal.Zero || priceBreak.Price.Value < minimumPrice)
                {
                    errorMessage = LocalizationConstants.Keyword.PriceInvalid.Localized();
                }

                if (errorMessage != null)
                {
                    // Every kind of problem, price ones too, is marked through QuantityIsValid and
                    // moves focus to the quantity field.
                    priceBreak.QuantityIsValid = false;
                    priceBreak.ShouldFocusOnQuantity = true;
                    platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), errorMessage, LocalizationConstants.Keyword.OK.Localized());
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A copy of the line goes to the server, so a refused save leaves the caller's line as it
        /// was. On success the quote details reload when they appear again.
        /// </summary>
        private async Task Save()
        {
            // Row checks run before the network check, so row errors show even when offline.
            if (QuoteLine == null || !ValidatePriceBreaks())
            {
                return;
            }

            RefreshOnlineStatus();
            if (IsOffline)
            {
                DisplayOfflinePopup();
                return;
            }

            // The JSON round trip gives a deep copy. Setting PricingRfq and its breaks below
            // therefore leaves QuoteLine and its PricingRfq unchanged.
            var updatedLine = JsonConvert.DeserializeObject<QuoteLine>(JsonConvert.SerializeObject(QuoteLine));
            updatedLine.PricingRfq = updatedLine.PricingRfq ?? new QuoteLinePricingRfq();
            // The last row is written with EndQty 0 whatever its field holds. Every other row is
            // written with the end that was typed.
            updatedLine.PricingRfq.PriceBreaks = priceBreakViewModels.Select((o, index) => new QuoteLinePriceBreak
            {
                StartQty = o.StartQty,
                EndQty = index == priceBreakViewModels.Count - 1 ? decimal.Zero : o.EndQty,
                Price = o.Price
            }).ToList();

            IsLoading = true;
            try
            {
                // A null result counts as a failure, as an exception does. Both keep the screen
                // open with the rows as typed.
                var result = await quoteLineService.UpdateQuoteLine(quoteId, updatedLine);
                if (result != null)
                {
                    platformService.DisplayToast(LocalizationConstants.Keyword.Success.Localized());
                    // The flag is set only after a successful update.
                    navigationState.Set(CoreConstants.QuoteDetailsShouldReloadKey, true);
                    // Cleared before Close is awaited, so loading ends before the screen goes. The
                    // finally block clears it again.
                    IsLoading = false;
                    await navigationService.Close(this, new QuotePricingResults { IsCancel = false });
                    return;
                }

                platformService.DisplayToast(LocalizationConstants.Keyword.Failed.Localized());
            }
            catch (Exception exception)
            {
                // The exception is tracked, then shown to the user as the same failure toast.
                trackingService.TrackException(exception);
                platformService.DisplayToast(LocalizationConstants.Keyword.Failed.Localized());
            }
            finally
            {
                IsLoading = false;
            }
        }
    }
}
