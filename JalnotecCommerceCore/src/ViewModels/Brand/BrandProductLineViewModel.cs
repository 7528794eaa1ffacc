/*
 * Lists the product lines of the brand passed in through Prepare, in a list or grid layout, and
 * opens a product list filtered to a line when one is selected. Prepare stores the parameter
 * before Initialize, which restores the saved presentation mode and then fetches the lines through
 * the brand service, rewriting each image path before binding. The overflow menu switches layout,
 * opens the page on the website, and offers the brand's external site only when the brand has a
 * non-empty URL. The grid column count is fixed in the constructor from the device's form factor
 * and orientation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Products;
using Jalnotec.Commerce.Utils.Logger;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Brand
{
    public class BrandProductLineViewModel : ViewModelBase<ProductLineViewModelParameter>
    {
        private MvxAsyncCommand<BrandProductLine> _selectProductLineCommand;
        private MvxObservableCollection<BrandProductLine> _productLines;
        /// <summary>
        /// Default grid width; SetColumns resets it in the constructor and raises the change
        /// notification.
        /// </summary>
        private int _columnNumber = 3;

        /// <summary>
        /// Null until Prepare runs; the loading, navigation, tracking and menu code all use
        /// null-conditional access or a null check on it.
        /// </summary>
        protected ProductLineViewModelParameter parameter;

        protected override string ScreenName => AnalyticsConstants.ScreenNameBrandProductLine;
        /// <summary>
        /// The preference key is built from the BrandCategoryViewModel type, not this class.
        /// </summary>
        protected override string ListPresentationModePreferenceKey => ListPresentationModePreferenceBaseKey + typeof(BrandCategoryViewModel);

        /// <summary>
        /// Created lazily on first access and then cached, so bindings always receive the same
        /// command instance.
        /// </summary>
        public MvxAsyncCommand<BrandProductLine> SelectProductLineCommand => _selectProductLineCommand ?? (_selectProductLineCommand = new MvxAsyncCommand<BrandProductLine>(async pl =>
        {
            await SelectProductLine(pl);
        }));

        public MvxObservableCollection<BrandProductLine> ProductLines
        {
            get => _productLines;
            set
            {
                _productLines = value;
                RaisePropertyChanged(() => ProductLines);
            }
        }

        public int ColumnNumber
        {
            get => _columnNumber;
            set
            {
                _columnNumber = value;
                RaisePropertyChanged(() => ColumnNumber);
            }
        }

        /// <summary>
        /// Null when there is no parameter or brand, and the value then goes to the base class's
        /// view-on-website handling.
        /// </summary>
        protected override string WebsitePath => parameter?.Brand?.DetailPagePath;

        private IBrandService brandService;

        public BrandProductLineViewModel(
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            IBrandService brandService,
            ILocalStorageService localStorageService,
            ISettingsService settingsService)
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
                settingsService)
        {
            this.brandService = brandService;
            SetColumns();
        }

        public override void Prepare(ProductLineViewModelParameter parameter)
        {
            this.parameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            HasOverflowMenu = true;

            // The stored integer is cast to the enum, and a value of None falls back to GridView.
            ListPresentationMode = (ListPresentationMode)localStorageService.LoadInt(ListPresentationModePreferenceKey);
            if (ListPresentationMode == ListPresentationMode.None)
            {
                ListPresentationMode = ListPresentationMode.GridView;
            }

            await LoadBrandProductLines();
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();
            Title = LocalizationConstants.Keyword.AllBrandProductLines.Localized();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            var trackEvent = new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName);

            var brand = parameter?.Brand;
            if (brand != null)
            {
                trackEvent.WithProperty(AnalyticsConstants.EventPropertyBrandId, brand.Id.ToString());
                trackEvent.WithProperty(AnalyticsConstants.EventPropertyBrandName, brand.Name);
            }

            trackingService.TrackEvent(trackEvent);
        }

        public async Task LoadBrandProductLines()
        {
            try
            {
                // The online status is refreshed before the early return, so it is current even
                // when nothing is loaded.
                RefreshOnlineStatus();

                // Returns without setting IsLoading; the finally block still sets it to false.
                if (SkipLoad || parameter == null || parameter.Brand == null)
                {
                    return;
                }
                IsLoading = true;

                var parameters = new ProductLinesQueryParameters
                {
                    BrandId = parameter.Brand.Id
                };

                var blResult = await brandService.GetBrandProductLines(parameters);

                // A null result or null ProductLines counts as a failure: offline shows the
                // offline message, otherwise a data error popup, and the current ProductLines are
                // kept.
                if (blResult?.ProductLines == null)
                {
                    if (IsOffline)
                    {
                        ShowOfflineMessage = true;
                    }
                    else
                    {
                        DisplayDataErrorPopup();
                    }
                    return;
                }

                var productLines = blResult?.ProductLines.ToList();
                // Each image path is rewritten in place through MakeImageUrl before the list is
                // wrapped in a new observable collection, so views bind to the converted paths.
                productLines.ForEach(pl => pl.FeaturedImagePath = pl.FeaturedImagePath.MakeImageUrl(true));
                ProductLines = new MvxObservableCollection<BrandProductLine>(productLines);
            }
            catch (Exception ex)
            {
                // The exception is reported to tracking and swallowed, so callers such as
                // Initialize continue; the finally block clears the loading indicator on every
                // path.
                trackingService?.TrackException(ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        public async Task SelectProductLine(BrandProductLine selectedProductLine)
        {
            if (selectedProductLine == null)
            {
                return;
            }

            // Both the brand and the chosen line are passed so the product list can filter to that
            // line.
            var productListParams = new ProductListViewModelParameter
            {
                ListType = ProductListViewModelParameter.ProductListType.ShopBrandProductLineProducts,
                Brand = parameter?.Brand,
                BrandProductLine = selectedProductLine
            };

            await navigationService.Navigate<ProductListViewModelParameter>(typeof(ProductListViewModel), productListParams);
        }

        protected override IToolMenu GetOverflowToolMenu()
        {
            var toolMenu = base.GetOverflowToolMenu();
            toolMenu.Items = new List<IToolMenuItem>
            {
                new ToolMenuItem
                {
                    // A check mark marks the active layout, for example " ✓" after the grid title
                    // when GridView is selected.
                    Title = LocalizationConstants.Keyword.ListView.Localized()
                                + (ListPresentationMode == ListPresentationMode.ListView ? " ✓" : string.Empty),
                    Action = ShowListView
                },
                new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.GridView.Localized()
                                + (ListPresentationMode == ListPresentationMode.GridView ? " ✓" : string.Empty),
                    Action = ShowGridView
                },
                new ToolMenuItem{
                    Title = LocalizationConstants.Keyword.ViewOnWebsite.Localized(),
                    Action = ViewOnWebsite
                }
            };
            // The brand-website item is added only when the brand has a non-empty external URL.
            if(!string.IsNullOrEmpty(parameter?.Brand?.ExternalUrl))
            {
                toolMenu.Items.Add(new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.ViewBrandWebsite.Localized(),
                    Action = ViewBrandWebsite
                });
            }
            return toolMenu;
        }

        protected void ViewBrandWebsite()
        {
            Logger.LogInfo("ViewBrandsWebsite {0} WebsitePath: {1} ", typeName, parameter?.Brand?.ExternalUrl);
            var externalUrl = parameter?.Brand?.ExternalUrl;
            // The URL is checked again because the action can run after the menu was built; an
            // empty URL shows a data error popup instead of opening anything.
            if (!string.IsNullOrEmpty(externalUrl))
            {
                var trackEvent = new AnalyticsEvent(AnalyticsConstants.EventViewOnWebsite, ScreenName).WithProperty(AnalyticsConstants.EventPropertyUrl, externalUrl);
                trackingService.TrackEvent(trackEvent);
                platformService.DisplayUrl(externalUrl);
                return;
            }
            DisplayDataErrorPopup();
        }

        private void SetColumns()
        {
            // Runs only from the constructor, so rotating the device later does not change the
            // column count; a tablet in landscape gets 4, every other case 3.
            ColumnNumber = 3;
            if (deviceService != null)
            {
                // set 4 columns on a landscape tablet
                if (deviceService.IsTablet && deviceService.IsLandscape)
                {
                    ColumnNumber = 4;
                }
            }
        }
    }
}
