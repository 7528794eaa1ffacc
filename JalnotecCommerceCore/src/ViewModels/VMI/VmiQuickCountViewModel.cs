/*
 * Provides an inventory-count scanner for the current VMI location. A scanned or typed value, or a
 * picked autocomplete entry, is looked up as a bin through the VMI locations service. Exactly one
 * match opens the count-inventory screen, and the entered quantity is written to the bin and
 * inserted into the scanner list. Suggestions come from the same bin query, using Filter instead
 * of SearchCriteria. Every lookup dereferences vmiService.CurrentVmiLocation, so a location must
 * be selected before scanning or searching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Models.Results;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Navigation;

namespace Jalnotec.Commerce.Core.ViewModels.VMI
{
    public class VmiQuickCountViewModel : QuickScannerViewModel
    {
        private readonly ISessionService sessionService;
        private readonly IVmiLocationsService vmiLocationsService;
        private readonly IVmiService vmiService;

        protected override string ScreenName => AnalyticsConstants.ScreenNameCountInventory;

        public override ScanningMode ScanningMode => ScanningMode.Count;

        /// <summary>
        /// Separates saved scan history per location, client host and user, e.g. location 42 and
        /// user u1 give "vmi_quick_count-42:&lt;host&gt;:u1"; a null location or session leaves
        /// that segment empty instead of throwing.
        /// </summary>
        public override string StorageQueueKey => $"vmi_quick_count-" + 
            $"{this.vmiService.CurrentVmiLocation?.Id}:{this.clientService.Host}:{this.sessionService.CurrentSession?.UserName}";

        /// <summary>
        /// The three VMI-related services are not passed to the base; they are kept here for the
        /// storage key and the bin lookups.
        /// </summary>
        public VmiQuickCountViewModel(
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            IFlashlightService flashlightService,
            IHapticFeedbackService hapticFeedbackService,
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            ILocalStorageService localStorageService,
            IAutocompleteService autocompleteService,
            IProductService productService,
            IAuthenticationService authenticationService,
            ISettingsService settingsService,
            IWishListService wishListService,
            ICacheService cacheService,
            ISessionService sessionService,
            IVmiLocationsService vmiLocationsService,
            IVmiService vmiService)
            : base(websiteService,
                appConfigurationService,
                trackingService,
                clientService,
                deviceService,
                networkService,
                platformService,
                navigationService,
                cartLineService,
                localStorageService,
                autocompleteService,
                productService,
                authenticationService,
                settingsService,
                wishListService,
                cacheService,
                flashlightService,
                hapticFeedbackService)
        {
            this.sessionService = sessionService;
            this.vmiLocationsService = vmiLocationsService;
            this.vmiService = vmiService;
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            // Runs after base.ReloadLocalization so these titles are the last values written; the
            // search bar mirrors them only if it already exists.
            this.ProductListTitle = LocalizationConstants.Keyword.CountHistory.Localized();
            this.Title = LocalizationConstants.Keyword.CountInventory.Localized();
            if (this.SearchBarViewModel != null)
            {
                this.SearchBarViewModel.Title = this.Title;
                this.SearchBarViewModel.ContentTitle = this.ProductListTitle;
            }
        }

        protected override IToolMenu GetOverflowToolMenu()
        {
            var toolMenu = base.GetOverflowToolMenu();
            // Replaces the base menu's items rather than appending, so the overflow menu holds
            // only the clear-history entry.
            toolMenu.Items = new List<IToolMenuItem>
            {
                new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.ClearHistory.Localized(),
                    Action = this.ClearHistory
                }
            };
            return toolMenu;
        }

        /// <summary>
        /// Resolves the scanned value to a single bin and returns true only when exactly one bin
        /// matches. Null or empty results and multiple matches each set Fail, show an alert naming
        /// the value, then return to Idle after it is dismissed. For example, a value matching 2
        /// bins shows the too-many-results alert and returns false.
        /// </summary>
        protected override async Task<bool> DoProcessScanned(string currentValue)
        {
            bool itemAdded = false;
            VmiBinQueryParameters parameters = new VmiBinQueryParameters()
            {
                VmiLocationId = this.vmiService.CurrentVmiLocation.Id,
                SearchCriteria = currentValue,
                Expand = "product"
            };
            // ConfigureAwait(true) resumes on the captured context, so the ScanState changes and
            // alerts that follow run where the view model was called.
            GetVmiBinResult result = await this.vmiLocationsService.GetVmiBins(parameters).ConfigureAwait(true);
            if (result == null || result.VmiBins == null || result.VmiBins.Count == 0)
            {
                this.ScanState = ScanState.Fail;
                await this.platformService.DisplayAlertAsync(null, string.Format(LocalizationConstants.Keyword.NotFoundForSearch.Localized(), currentValue), LocalizationConstants.Keyword.OK.Localized()).ConfigureAwait(true);

                this.ScanState = ScanState.Idle;
            }
            else if (result.VmiBins.Count != 1)
            {
                this.ScanState = ScanState.Fail;
                await this.platformService.DisplayAlertAsync(null, string.Format(LocalizationConstants.Keyword.TooManyResultsForSearch.Localized(), currentValue), LocalizationConstants.Keyword.OK.Localized()).ConfigureAwait(true);

                this.ScanState = ScanState.Idle;
            }
            else
            {
                // Set before the modal opens, so the method reports true once a single bin
                // matched, whatever the user does in the count screen.
                itemAdded = true;
                this.ShouldShowAutocompleteResults = false;
                // Count is 1 here, so FirstOrDefault returns that bin.
                VmiBinModel vmiBin = result?.VmiBins?.FirstOrDefault();
                // Success feedback and the scroll flag are applied only after the count screen
                // closes.
                await PresentVmiCountBinModal(vmiBin).ConfigureAwait(true);
                this.hapticFeedbackService.PerformFeedback(HapticType.Success);
                this.ScanState = ScanState.Success;
                this.ShouldScrollToTop = true;
            }
            return itemAdded;
        }

        /// <summary>
        /// Autocomplete picks reuse the scan path with the bin number, so they are subject to the
        /// same exactly-one-match rule and alerts.
        /// </summary>
        protected override async Task DoProcessAutocomplete(AutocompleteProduct autocompleteProduct)
        {
            await this.DoProcessScanned(autocompleteProduct.BinNumber);
        }
        /// <summary>
        /// Returns one suggestion per bin that has an expanded product; bins without one are
        /// skipped, and a null response yields an empty list rather than null.
        /// </summary>
        protected override async Task<IList<AutocompleteProduct>> GetAutoCompletProduct(string searchQuery)
        {
            var result = new List<AutocompleteProduct>();
            var parameters = new VmiBinQueryParameters()
            {
                VmiLocationId = vmiService.CurrentVmiLocation.Id,
                Filter = searchQuery,
                Expand = "product",
            };
            GetVmiBinResult vmiBinResult = await vmiLocationsService.GetVmiBins(parameters).ConfigureAwait(true);
            if (vmiBinResult?.VmiBins != null)
            {
                foreach (VmiBinModel vmiBin in vmiBinResult.VmiBins)
                {
                    if (vmiBin.Product != null)
                    {
                        result.Add(new AutocompleteProduct()
                        {
                            Id = vmiBin.Product.Id.ToString(),
                            Title = vmiBin.Product.ShortDescription,
                            Subtitle = vmiBin.Product.PageTitle,
                            Image = vmiBin.Product.MediumImagePath,
                            Name = vmiBin.Product.Name,
                            ErpNumber = vmiBin.Product.ERPNumber,
                            BrandName = vmiBin.Product.Brand?.Name,
                            BrandDetailPagePath = vmiBin.Product.Brand?.LogoSmallImagePath,
                            BinNumber = vmiBin.BinNumber,
                        });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Declared async void because it overrides a void member; callers cannot await the modal
        /// or observe its completion.
        /// </summary>
        protected override async void NewCountProductItem(QuickScannerItemViewModel productViewModel)
        {
            await this.PresentVmiCountBinModal(productViewModel?.VmiBin);
        }

        /// <summary>
        /// Opens the count-inventory screen for the bin and awaits its result. A null bin, a null
        /// result or IsCanceled equal to true leaves the list unchanged. Otherwise the passed bin's
        /// LastCountQty is overwritten with the entered quantity and a converted item is inserted
        /// into the scanner list.
        /// </summary>
        private async Task PresentVmiCountBinModal(VmiBinModel vmiBin)
        {
            if (vmiBin == null)
            {
                return;
            }
            var countResult = await this.navigationService.Navigate<CountInventoryViewModel, CountInventoryParameters, CountInventoryResult>(new CountInventoryParameters
            {
                VmiBin = vmiBin
            });
            if (countResult != null)
            {
                if (countResult.IsCanceled == true)
                {
                    return;
                }

                vmiBin.LastCountQty = countResult.Quantity;
                var quickScannerItemViewModel = this.ConvertVmiBinToQuickScannerItem(vmiBin, countResult.Quantity);

                await this.InsertItemIntoQuickScannerList(quickScannerItemViewModel);
            }
        }
    }
}
