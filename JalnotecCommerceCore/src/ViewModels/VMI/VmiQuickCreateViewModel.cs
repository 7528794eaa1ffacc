/*
 * Provides an order-building scanner for the current VMI location. A scanned or typed value, or a
 * picked autocomplete entry, is resolved through the VMI locations service to exactly one bin.
 * That bin's product is then handed to the inherited CheckProductIfAddPossible. Suggestions are
 * built from bins matched by Filter, and the storage key keeps saved contents apart per location,
 * host and user. CurrentVmiLocation must be set before any lookup, because its Id is read without
 * a null check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Models.Results;
using Jalnotec.Commerce.API.Services;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace Jalnotec.Commerce.Core.ViewModels.VMI
{
    public class VmiQuickCreateViewModel : QuickScannerViewModel
    {
        private readonly ISessionService sessionService;
        private readonly IVmiLocationsService vmiLocationsService;
        private readonly IVmiService vmiService;

        protected override string ScreenName => AnalyticsConstants.ScreenNameVmiCreateOrder;

        public override ScanningMode ScanningMode => ScanningMode.Create;

        /// <summary>
        /// Same layout as the count screen's key but with the "vmi_quick_create-" prefix, so count
        /// history and order contents for the same location and user never share storage; null
        /// location or session leaves an empty segment.
        /// </summary>
        public override string StorageQueueKey => $"vmi_quick_create-" +
            $"{this.vmiService.CurrentVmiLocation?.Id}:{this.clientService.Host}:{this.sessionService.CurrentSession?.UserName}";

        /// <summary>
        /// The session, locations and VMI services are kept here rather than passed to the base,
        /// for the storage key and the bin queries.
        /// </summary>
        public VmiQuickCreateViewModel(
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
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
            IVmiService vmiService,
            IFlashlightService flashlightService,
            IHapticFeedbackService hapticFeedbackService)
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
            this.vmiService = vmiService;
            this.vmiLocationsService = vmiLocationsService;
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            // Assigned after the base call so these titles are the last written; the search bar is
            // updated only when it already exists.
            this.ProductListTitle = LocalizationConstants.Keyword.OrderContents.Localized();
            this.Title = LocalizationConstants.Keyword.CreateOrder.Localized();
            if (this.SearchBarViewModel != null)
            {
                this.SearchBarViewModel.Title = this.Title;
                this.SearchBarViewModel.ContentTitle = this.ProductListTitle;
            }
        }

        /// <summary>
        /// Returns true only when the query yields exactly one bin. A null or empty result shows
        /// the not-found alert and two or more show the too-many-results alert; in both cases the
        /// state goes from Fail to Idle once the alert is dismissed. Unlike the count screen, no
        /// modal is opened; the matched bin's product goes straight to CheckProductIfAddPossible.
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
            // ConfigureAwait(true) keeps the following ScanState changes and alerts on the
            // captured context.
            GetVmiBinResult result = await this.vmiLocationsService.GetVmiBins(parameters).ConfigureAwait(true);
            if (result == null || result.VmiBins == null || result.VmiBins.Count == 0)
            {
                this.ScanState = ScanState.Fail;
                await this.platformService.DisplayAlertAsync(null, string.Format(LocalizationConstants.Keyword.NotFoundForSearch.Localized(), currentValue),  LocalizationConstants.Keyword.OK.Localized()).ConfigureAwait(true);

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
                // True is set before the product check, so the return value reflects only that one
                // bin matched.
                itemAdded = true;
                this.ShouldShowAutocompleteResults = false;
                // With exactly one bin present, FirstOrDefault returns it.
                VmiBinModel vmiBin = result?.VmiBins?.FirstOrDefault();
                // The product is present only because the query expanded it with "product".
                await this.CheckProductIfAddPossible(vmiBin.Product).ConfigureAwait(true);
                this.hapticFeedbackService.PerformFeedback(HapticType.Success);
                this.ScanState = ScanState.Success;
                this.ShouldScrollToTop = true;
            }
            return itemAdded;
        }

        /// <summary>
        /// Reruns the scan path with the chosen bin number, so a pick must also resolve to exactly
        /// one bin.
        /// </summary>
        protected override async Task DoProcessAutocomplete(AutocompleteProduct autocompleteProduct)
        {
            await this.DoProcessScanned(autocompleteProduct.BinNumber);
        }

        /// <summary>
        /// Produces suggestions only for bins whose product was expanded; a null response or null
        /// bin list gives an empty list, never null.
        /// </summary>
        protected override async Task<IList<AutocompleteProduct>> GetAutoCompletProduct(string searchQuery)
        {
            var result = new List<AutocompleteProduct>();
            var parameters = new VmiBinQueryParameters()
            {
                VmiLocationId = this.vmiService.CurrentVmiLocation.Id,
                Filter = searchQuery,
                Expand = "product",
            };
            GetVmiBinResult vmiBinResult = await this.vmiLocationsService.GetVmiBins(parameters).ConfigureAwait(true);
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
    }
}
