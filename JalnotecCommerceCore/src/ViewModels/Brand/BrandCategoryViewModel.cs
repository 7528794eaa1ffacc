/*
 * Drives a screen that lists a brand's categories, showing either the brand's top-level categories
 * or the subcategories of one category, and lets the user drill down through them. Prepare stores
 * the navigation parameter, and Initialize restores the saved list or grid mode before calling
 * LoadCategories. LoadCategories picks a service query based on whether the parameter carries a
 * category. SelectCategory either opens another instance of this screen for the tapped category or
 * opens the product list. The same parameter also feeds the title, the analytics properties, the
 * website path and the overflow menu.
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
using Jalnotec.Commerce.Core.ViewModels.Products;
using Jalnotec.Commerce.Utils.Logger;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Brand
{
    public class BrandCategoryViewModel : ViewModelBase<CategoryViewModelParameter>
    {
	    /// <summary>
	    /// Provides both category queries: the top-level list for a brand and the subcategories of
	    /// one category.
	    /// </summary>
	    private readonly IBrandService brandService ;

        private MvxAsyncCommand<BrandCategory> selectCategoryCommand;
        private MvxObservableCollection<BrandCategory> categories;
        /// <summary>
        /// Starts at 3 and is set again by SetColumns in the constructor.
        /// </summary>
        private int columnNumber = 3;

        /// <summary>
        /// Null until Prepare runs; while it or its Brand is null, LoadCategories returns without
        /// querying.
        /// </summary>
        protected CategoryViewModelParameter parameter;

        protected override string ScreenName => AnalyticsConstants.ScreenNameBrandCategory;

        /// <summary>
        /// The key is built from the type, so every drill-down level of this screen reads and
        /// writes the same saved presentation mode.
        /// </summary>
        protected override string ListPresentationModePreferenceKey => ListPresentationModePreferenceBaseKey + typeof(BrandCategoryViewModel);

        public MvxAsyncCommand<BrandCategory> SelectCategoryCommand
        {
            get
            {
                // Created on first access and reused afterwards, so bindings always see the same
                // command instance.
                selectCategoryCommand = selectCategoryCommand ?? new MvxAsyncCommand<BrandCategory>(SelectCategory);
                return selectCategoryCommand;
            }
        }

        public MvxObservableCollection<BrandCategory> Categories
        {
            get => categories;
            set
            {
                categories = value;
                RaisePropertyChanged(() => Categories);
            }
        }

        public int ColumnNumber
        {
            get => columnNumber;
            set
            {
                columnNumber = value; 
                RaisePropertyChanged(() => ColumnNumber);
            }
        }

        protected override string WebsitePath => parameter?.Brand?.DetailPagePath;

        public BrandCategoryViewModel(
            IWebsiteService websiteService,
            Services.Interfaces.IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            Services.Interfaces.IDeviceService deviceService,
            INetworkService networkService,
            Services.Interfaces.IPlatformService platformService,
            MvvmCross.Navigation.IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            IBrandService brandService,
            ILocalStorageService localStorageService,
            ISettingsService settingsService) 
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, 
                platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
	        this.brandService = brandService;
	        // The column count is computed here, once, from the device state at construction time.
	        SetColumns();
        }

        public override void Prepare(CategoryViewModelParameter parameter)
        {
            this.parameter = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            HasOverflowMenu = true;
            // The stored int is cast straight to the enum; when it maps to None, the grid view is
            // used instead.
            ListPresentationMode = (ListPresentationMode)localStorageService.LoadInt(ListPresentationModePreferenceKey);
            if (ListPresentationMode == ListPresentationMode.None)
            {
                ListPresentationMode = ListPresentationMode.GridView;
            }
            
            // Runs after the presentation mode is settled, so the first list is drawn in the
            // restored mode.
            await LoadCategories();
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();
            // With no parameter, the title is left as the base class set it; otherwise a category
            // level shows the category's short description and the brand root shows a generic
            // localized title.
            if (parameter != null)
            {
                if (parameter.BrandCategory != null)
                {
                    Title = parameter.BrandCategory.CategoryShortDescription;
                }
                else
                {
                    Title = LocalizationConstants.Keyword.AllBrandCategories.Localized();
                }
            }
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // The event carries brand and category identity only for the parts the parameter
            // actually holds.
            var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName);
            var brand = parameter?.Brand;
            if (brand != null)
            {
                analyticsEvent.WithProperty(AnalyticsConstants.EventPropertyBrandId, brand.Id.ToString());
                analyticsEvent.WithProperty(AnalyticsConstants.EventPropertyBrandName, brand.Name);
            }
            var brandCategory = parameter?.BrandCategory;
            if (brandCategory != null)
            {
                analyticsEvent.WithProperty(AnalyticsConstants.EventPropertyReferenceId, brandCategory.CategoryId.ToString());
                analyticsEvent.WithProperty(AnalyticsConstants.EventPropertyReferenceName, brandCategory.CategoryName);
            }
            trackingService.TrackEvent(analyticsEvent);
        }

        public async Task LoadCategories()
        {
            try
            {
                // Updating the online status first keeps IsOffline current for the failure branch
                // below.
                RefreshOnlineStatus();
                // A call made while a load is in progress returns early.
                if (IsLoading)
                {
                    return;
                }
                // Without a brand there is nothing to query, and Categories keeps its previous
                // value.
                if (parameter == null || parameter.Brand == null)
                {
                    return;
                }
                
                IsLoading = true;
                var queryParameter = new BrandCategoriesQueryParameter()
                {
                    BrandId = parameter.Brand.Id,
                    MaximumDepth = 2
                };
                List<BrandCategory> newCategories = null;
                          
                // A category in the parameter means this is a drill-down level, so its
                // subcategories are fetched; otherwise all categories of the brand are fetched.
                if(parameter.BrandCategory != null)
                {
                    queryParameter.CategoryId = parameter.BrandCategory.CategoryId;
                    queryParameter.ProductListPagePath = parameter.BrandCategory.ProductListPagePath;
                    var result = await brandService.GetBrandCategorySubCategories(queryParameter);
                    if (result?.SubCategories != null)
                    {
                        // Subcategories come back in a different model and are converted so both
                        // paths produce the same BrandCategory list.
                        newCategories = result.SubCategories.Select(c =>
                        {
                            return BrandCategory.MapCategoryToBrandCategory(c);
                        }).ToList();

                    }
                } 
                else {
                    // Requests everything in a single page, so the full list arrives without
                    // paging.
                    queryParameter.PageSize = int.MaxValue;
                    var result = await brandService.GetBrandCategories(queryParameter);
                    if (result?.BrandCategories != null)
                    {
                        newCategories = result.BrandCategories.ToList();
                    }
                }
                
                // Null means no result or no list came back, and the message shown depends on
                // connectivity; an empty list is not an error and simply yields an empty
                // collection.
                if (newCategories == null)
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
                foreach (var category in newCategories)
                {
                    // Each image path is rewritten in place into a full URL before the list is
                    // bound.
                    category.FeaturedImagePath = category.FeaturedImagePath.MakeImageUrl();

                }
                
                // Replacing the whole collection raises one Categories change, which rebinds the
                // view in a single step.
                Categories = new MvxObservableCollection<BrandCategory>(newCategories);
            }
            catch (Exception ex)
            {
                // Exceptions are tracked rather than rethrown, so the screen keeps its previous
                // categories.
                trackingService?.TrackException(ex);
            }
            finally
            {
                // Clears the loading flag on every exit path, including the early returns above.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Makes an extra service call to decide where to go. For example, a tapped category that
        /// has subcategories opens a new BrandCategoryViewModel whose parameter carries that
        /// category, and its LoadCategories then lists those subcategories. A leaf category opens
        /// the brand-category product list instead.
        /// </summary>
        public async Task SelectCategory(BrandCategory category)
        {
            if (category == null)
            {
                return;
            }
            var queryParameter = new BrandCategoriesQueryParameter()
            {
                BrandId = category.BrandId,
                CategoryId = category.CategoryId
            };
            var result = await brandService.GetBrandCategorySubCategories(queryParameter);
            // Only a non-empty subcategory list leads to drilling down; a null result, a null list
            // or an empty list all lead to the product list.
            if(result != null && result.SubCategories != null && result.SubCategories.Any())
            {
                var newParameter = new CategoryViewModelParameter()
                {
                    Brand = parameter.Brand,
                    BrandCategory = category
                };
                // The brand is taken from this screen's parameter, not from the tapped category,
                // so every level keeps the same brand object.
                await navigationService.Navigate(typeof(BrandCategoryViewModel), newParameter);
            }
            else
            {
                var newParameter = new ProductListViewModelParameter()
                {
                    ListType = ProductListViewModelParameter.ProductListType.ShopBrandCategoryProducts,
                    Brand = parameter?.Brand,
                    BrandCategory = category,
                };
                await navigationService.Navigate(typeof(ProductListViewModel), newParameter);
            }     
        }

        protected override IToolMenu GetOverflowToolMenu()
        {
            var overflowMenu = base.GetOverflowToolMenu();
            // Replaces whatever items the base menu had. The entry for the active mode gets a
            // trailing check mark; in grid mode, for example, only the second entry is marked.
            overflowMenu.Items = new List<IToolMenuItem>
            {
                new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.ListView.Localized() + (ListPresentationMode == ListPresentationMode.ListView ? " ✓" : string.Empty),
                    Action = ShowListView
                },
                new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.GridView.Localized() + (ListPresentationMode == ListPresentationMode.GridView ? " ✓" : string.Empty),
                    Action = ShowGridView
                },
                new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.ViewOnWebsite.Localized(),
                    Action = ViewOnWebsite
                }
            };
			
            // The brand-website entry is added only when the brand has a non-empty external URL.
            if (!string.IsNullOrEmpty(parameter?.Brand?.ExternalUrl))
            {
                overflowMenu.Items.Add(new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.ViewBrandWebsite.Localized(),
                    Action = ViewBrandWebsite
                });
            }

            return overflowMenu;
        }
        
        protected void ViewBrandWebsite()
        {
            Logger.LogInfo("ViewBrandsWebsite {0} WebsitePath: {1} ", typeName, parameter?.Brand?.ExternalUrl);
            // The URL is checked again when the action runs. An empty URL shows the data error
            // popup; otherwise the event is tracked before the URL is opened.
            if (!string.IsNullOrEmpty(parameter?.Brand?.ExternalUrl))
            {
                var url = parameter.Brand.ExternalUrl;
				var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewOnWebsite, ScreenName)
                    .WithProperty(AnalyticsConstants.EventPropertyUrl, url);
                trackingService.TrackEvent(analyticsEvent);                
                platformService.DisplayUrl(url);
            }
            else
            {
                DisplayDataErrorPopup();
            }
        }

	    /// <summary>
	    /// Uses 3 columns by default and 4 on a tablet in landscape; a null device service leaves
	    /// it at 3.
	    /// </summary>
	    private void SetColumns()
	    {
			ColumnNumber = 3;
			if (deviceService != null && deviceService.IsTablet && deviceService.IsLandscape)
			{
				ColumnNumber = 4;
			}
		}
    }
}
