/*
 * Drives a product filter screen for a product list. Prepare takes the list context and the query
 * parameters, and seeds the selected attribute value, brand, product line and category ids from
 * that query. Each toggle in SelectFilter updates those selections and calls LoadFilters, which
 * writes them back into the query, requests products again and rebuilds the facet groups from the
 * facets in the result. The list type decides which facet groups are offered and which selections
 * SelectedFilterCount adds up, and the two rules are separate. Showing the screen, clearing and
 * saving each send an analytics event with the reference fields that Prepare sets up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Models.Results;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Products
{
    /// <summary>
    /// Navigation parameter for the filter screen. The list context decides which facet groups and
    /// counts apply. The query object carries the starting selections, and LoadFilters writes each
    /// new selection back into it.
    /// </summary>
    public class ProductFilterParameter : FilterParameter
    {
        public ProductListViewModelParameter ListParameter;

        public ProductsQueryParameters ProductsParameters;
    }

    public class ProductFilterViewModel : FilterBaseViewModel<ProductFilterParameter>
    {
        /// <summary>
        /// Reference id, name and type sent with every analytics event from this screen.
        /// SetupAnalyticsFields sets them once, in Prepare; list types it does not handle leave
        /// them null.
        /// </summary>
        private string eventPropertyReferenceId;
        private string eventPropertyReferenceName;
        private string eventPropertyReferenceType;
        private ProductListViewModelParameter listParameter;
        private ProductsQueryParameters productsParameters;
        private readonly IProductService productService;
        /// <summary>
        /// Once Prepare runs, each of these lists is the same list object the query holds, so
        /// adding or removing ids here also changes the query's lists.
        /// </summary>
        private List<Guid?> selectedAttributeValueIds = new List<Guid?>();
        private List<Guid?> selectedBrandIds = new List<Guid?>();
        private Guid? selectedCategoryId;
        /// <summary>
        /// Kept apart from selectedCategoryId so that the starting category survives later category
        /// selections.
        /// </summary>
        private Guid? initialCategoryId;
        private List<Guid?> selectedProductLineIds = new List<Guid?>();

        public ProductFilterViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService,
            IDeviceService deviceService, INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService,
            ILocalStorageService localStorageService, IProductService productService, ISettingsService settingsService) : base(websiteService, appConfigurationService, trackingService, clientService, 
            deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.productService = productService;
        }

        public ProductsQueryParameters ProductsParameters
        {
            get => productsParameters;
            set
            {
                productsParameters = value;
                RaisePropertyChanged(() => ProductsParameters);
            }
        }

        protected override string ScreenName => AnalyticsConstants.ScreenNameFilterSelection;

        public List<Guid?> SelectedAttributeValueIds
        {
            // Falls back to a new empty list when the field is null, so Count and the assignment
            // into the query never see null.
            get => selectedAttributeValueIds ?? new List<Guid?>();
            private set
            {
                selectedAttributeValueIds = value;
                RaisePropertyChanged(() => SelectedAttributeValueIds);
            }
        }

        public List<Guid?> SelectedBrandIds
        {
            get => selectedBrandIds ?? new List<Guid?>();
            private set
            {
                selectedBrandIds = value;
                RaisePropertyChanged(() => SelectedBrandIds);
            }
        }

        public List<Guid?> SelectedProductLineIds
        {
            get => selectedProductLineIds ?? new List<Guid?>();
            private set
            {
                selectedProductLineIds = value;
                RaisePropertyChanged(() => SelectedProductLineIds);
            }
        }

        public Guid? SelectedCategoryId
        {
            get => selectedCategoryId;
            private set
            {
                selectedCategoryId = value;
                RaisePropertyChanged(() => SelectedCategoryId);
            }
        }

        /// <summary>
        /// Adds up only the selection kinds that apply to the current list type, and returns 0
        /// without a list context or for other list types. For example, on a brand product list
        /// with 2 attribute values, 1 product line and a category selected, the result is 2 + 1 + 1
        /// = 4. Any brand ids are ignored there.
        /// </summary>
        public int SelectedFilterCount
        {
            get
            {
                if (listParameter == null)
                {
                    return 0;
                }

                switch (listParameter.ListType)
                {
                    // Search results count every kind, and the category adds 1 when one is set.
                    case ProductListViewModelParameter.ProductListType.SearchProducts:
                        return SelectedAttributeValueIds.Count + SelectedBrandIds.Count + SelectedProductLineIds.Count + (SelectedCategoryId.HasValue ? 1 : 0);
                    // Category lists count attribute values, brands and product lines, but not the
                    // category.
                    case ProductListViewModelParameter.ProductListType.CategoryProducts:
                        return SelectedAttributeValueIds.Count + SelectedBrandIds.Count + SelectedProductLineIds.Count;
                    case ProductListViewModelParameter.ProductListType.ShopBrandProducts:
                        return SelectedAttributeValueIds.Count + SelectedProductLineIds.Count + (SelectedCategoryId.HasValue ? 1 : 0);
                    // A brand category list leaves out both brands and the category.
                    case ProductListViewModelParameter.ProductListType.ShopBrandCategoryProducts:
                        return SelectedAttributeValueIds.Count + SelectedProductLineIds.Count;
                    // A brand product line list counts only attribute values and the category.
                    case ProductListViewModelParameter.ProductListType.ShopBrandProductLineProducts:
                        return SelectedAttributeValueIds.Count + (SelectedCategoryId.HasValue ? 1 : 0);
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Finds the selection list for the toggled value's facet type, adds or removes the parsed
        /// id, then reloads facets so the offered values follow the new query. The category is
        /// single-valued: selecting it replaces the current one, and deselecting it sets null. new
        /// Guid throws FormatException when Id is not a Guid string.
        /// </summary>
        public override async Task SelectFilter(FilterValueViewModel filterValue)
        {
            List<Guid?> itemList = null;
            switch (filterValue.FacetType)
            {
                case FacetType.AttributeValueFacet:
                    itemList = SelectedAttributeValueIds;
                    break;
                case FacetType.BrandFacet:
                    itemList = SelectedBrandIds;
                    break;
                case FacetType.ProductLineFacet:
                    itemList = SelectedProductLineIds;
                    break;
                case FacetType.CategoryFacet:
                    SelectedCategoryId = filterValue.IsSelected ? new Guid(filterValue.Id) : (Guid?)null;
                    await LoadFilters();
                    return;
            }

            // Facet types not handled above change nothing, and no reload happens.
            if (itemList == null)
            {
                return;
            }

            var filterId = new Guid(filterValue.Id);
            if (filterValue.IsSelected)
            {
                // Add does not look for an existing id, so selecting the same value twice stores
                // it twice. RemoveAll below drops every copy.
                itemList.Add(filterId);
            }
            else
            {
                // Matches entries that hold filterId's value; null entries never match.
                itemList.RemoveAll(u => u.Equals(filterId));
            }

            await LoadFilters();
        }

        /// <summary>
        /// Must run before LoadFilters, because LoadFilters writes into productsParameters, which
        /// stays null until here. parameter.ProductsParameters must be non-null, since its lists
        /// are read straight away. The property setters store the query's own lists, not copies.
        /// </summary>
        public override void Prepare(ProductFilterParameter parameter)
        {
            listParameter = parameter.ListParameter;
            productsParameters = parameter.ProductsParameters;

            SelectedAttributeValueIds = parameter.ProductsParameters.AttributeValueIds;
            SelectedBrandIds = parameter.ProductsParameters.BrandIds;
            SelectedProductLineIds = parameter.ProductsParameters.ProductLineIds;
            SelectedCategoryId = parameter.ProductsParameters.CategoryId;
            initialCategoryId = parameter.ProductsParameters.CategoryId;

            // Runs after listParameter is assigned, because the analytics fields are derived from
            // it.
            SetupAnalyticsFields();
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();
            // Replaces the base class's text for the case where a reload produces no facet groups.
            NoFacetsFoundInfoText = LocalizationConstants.Keyword.NoFiltersAvailable.Localized();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // The screen-view event carries the reference fields from Prepare. For search lists
            // only the reference type is set.
            var screenNameEvent = new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceId, eventPropertyReferenceId)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceName, eventPropertyReferenceName)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, eventPropertyReferenceType);
            trackingService.TrackEvent(screenNameEvent);
        }

        /// <summary>
        /// Copies the current selections into the query, fetches products with it, and rebuilds
        /// Filters from the returned facets. Any exception is sent to tracking and leaves the
        /// previous Filters in place. IsLoading is reset in finally on both paths.
        /// </summary>
        protected override async Task LoadFilters()
        {
            IsLoading = true;

            try
            {
                productsParameters.AttributeValueIds = SelectedAttributeValueIds;
                productsParameters.BrandIds = SelectedBrandIds;
                productsParameters.ProductLineIds = SelectedProductLineIds;
                productsParameters.CategoryId = SelectedCategoryId;

                var requestResult = await productService.GetProducts(productsParameters);

                var filters = GetAvailableFiltersCollection(requestResult);

                // A new observable collection replaces the old one, so bound views get the whole
                // group list at once.
                Filters = new MvxObservableCollection<FilterValueViewModelCollection>(filters);

                // An empty rebuild turns on the no-facets text set in ReloadLocalization.
                NoFacetsFound = Filters == null || Filters.Count == 0;
            }
            catch (Exception exception)
            {
                trackingService.TrackException(exception);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Sends the reset event first, then empties the selection lists in place before the base
        /// class runs. Because those lists are shared, the query's lists are emptied as well.
        /// </summary>
        protected override void Clear()
        {
            var resetFilterEvent = new AnalyticsEvent(AnalyticsConstants.EventResetFilter, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceId, eventPropertyReferenceId)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceName, eventPropertyReferenceName)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, eventPropertyReferenceType);
            trackingService.TrackEvent(resetFilterEvent);

            SelectedAttributeValueIds.Clear();
            SelectedBrandIds.Clear();
            SelectedProductLineIds.Clear();
            // Falls back to the category the query held when the screen was prepared, since
            // LoadFilters overwrites the query's category with each selection.
            SelectedCategoryId = initialCategoryId;

            base.Clear();
        }

        protected override void Save()
        {
            // The count sent with the event follows SelectedFilterCount's list-type rules at the
            // moment of saving.
            var filterCount = SelectedFilterCount;

            var filterEvent = new AnalyticsEvent(AnalyticsConstants.EventFilter, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceId, eventPropertyReferenceId)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceName, eventPropertyReferenceName)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, eventPropertyReferenceType)
                .WithProperty(AnalyticsConstants.EventPropertyFilterCount, filterCount.ToString());
            trackingService.TrackEvent(filterEvent);

            base.Save();
        }

        /// <summary>
        /// Fills the analytics reference fields from the list context, and returns early without
        /// one. The null-conditional reads give a null id and name when the category, brand,
        /// product line or brand category is missing. The only exception is category lists, which
        /// fall back to a localized products name.
        /// </summary>
        private void SetupAnalyticsFields()
        {
            if (listParameter == null)
            {
                return;
            }

            switch (listParameter.ListType)
            {
                case ProductListViewModelParameter.ProductListType.CategoryProducts:
                    eventPropertyReferenceId = listParameter.Category?.Id.ToString();
                    eventPropertyReferenceName = listParameter.Category?.ShortDescription ?? LocalizationConstants.Keyword.Products.Localized();
                    eventPropertyReferenceType = AnalyticsConstants.ScreenNameProductList;
                    break;
                case ProductListViewModelParameter.ProductListType.ShopBrandProducts:
                    eventPropertyReferenceId = listParameter.Brand?.Id.ToString();
                    eventPropertyReferenceName = listParameter.Brand?.Name;
                    eventPropertyReferenceType = AnalyticsConstants.ScreenNameBrandProductList;
                    break;
                // Search lists have no single referenced item, so only the type is set.
                case ProductListViewModelParameter.ProductListType.SearchProducts:
                    eventPropertyReferenceType = AnalyticsConstants.ScreenNameSearch;
                    break;
                case ProductListViewModelParameter.ProductListType.ShopBrandProductLineProducts:
                    eventPropertyReferenceId = listParameter.BrandProductLine?.Id.ToString();
                    eventPropertyReferenceName = listParameter.BrandProductLine?.Name;
                    eventPropertyReferenceType = AnalyticsConstants.ScreenNameBrandProductLineProductList;
                    break;
                case ProductListViewModelParameter.ProductListType.ShopBrandCategoryProducts:
                    eventPropertyReferenceId = listParameter.BrandCategory?.CategoryId.ToString();
                    eventPropertyReferenceName = listParameter.BrandCategory?.CategoryName;
                    eventPropertyReferenceType = AnalyticsConstants.ScreenNameBrandCategoryProductList;
                    break;
            }
        }

        /// <summary>
        /// Builds the facet groups in a fixed order: categories, brands, product lines, then
        /// attributes. Builders that return null or an empty list add nothing. Without a list type
        /// no groups are built, and the fetched result is ignored.
        /// </summary>
        private List<FilterValueViewModelCollection> GetAvailableFiltersCollection(GetProductCollectionResult requestResult)
        {
            var filters = new List<FilterValueViewModelCollection>();

            var listType = listParameter?.ListType;
            if (listType == null)
            {
                return filters;
            }

            var categoriesFilters = GetCategoriesFilters(requestResult, listType.Value);
            var brandFilters = GetBrandsFilters(requestResult, listType.Value);
            var productLineFilters = GetProductLinesFilters(requestResult, listType.Value);
            var attributeFilters = GetAttributeValueFilters(requestResult);

            var allFilters = new List<List<FilterValueViewModelCollection>>
            {
                categoriesFilters,
                brandFilters,
                productLineFilters,
                attributeFilters
            };

            foreach (var filter in allFilters)
            {
                if (filter != null && filter.Count > 0)
                {
                    // Concat followed by ToList builds a new list each time and keeps the order of
                    // the groups.
                    filters = filters.Concat(filter).ToList();
                }
            }

            return filters;
        }

        /// <summary>
        /// Returns null, not an empty list, when there is no result or there are no category
        /// facets, and for search and brand category lists. The caller skips null. Otherwise it
        /// returns one group holding every category facet, with its selected state taken from the
        /// result.
        /// </summary>
        private List<FilterValueViewModelCollection> GetCategoriesFilters(GetProductCollectionResult requestResult, ProductListViewModelParameter.ProductListType listType)
        {
            if (requestResult == null || requestResult.CategoryFacets.Count == 0)
                return null;

            if (listType == ProductListViewModelParameter.ProductListType.SearchProducts || listType == ProductListViewModelParameter.ProductListType.ShopBrandCategoryProducts)
                return null;

            var filterCollection = new FilterValueViewModelCollection
            {
                Title = LocalizationConstants.Keyword.Categories.Localized(),
                Values = new List<FilterValueViewModel>()
            };

            foreach (var category in requestResult.CategoryFacets)
            {
                filterCollection.Values.Add(new FilterValueViewModel
                {
                    Id = category.CategoryId.ToString(),
                    Title = category.ShortDescription,
                    IsSelected = category.Selected,
                    FacetType = FacetType.CategoryFacet
                });
            }

            // The expand/collapse control shows once a group has more than 6 values: 7 categories
            // show it, 6 do not.
            filterCollection.ExpandCollapseButtonVisible = filterCollection.Values.Count > 6;

            return new List<FilterValueViewModelCollection> { filterCollection };
        }

        /// <summary>
        /// Builds one brand group from the brand facets. It returns null for no facets and for the
        /// three brand-scoped list types, where the brand comes from the list itself.
        /// </summary>
        private List<FilterValueViewModelCollection> GetBrandsFilters(GetProductCollectionResult requestResult, ProductListViewModelParameter.ProductListType listType)
        {
            if (requestResult == null || requestResult.BrandFacets.Count == 0)
                return null;

            if (listType == ProductListViewModelParameter.ProductListType.ShopBrandProducts ||
                listType == ProductListViewModelParameter.ProductListType.ShopBrandCategoryProducts ||
                listType == ProductListViewModelParameter.ProductListType.ShopBrandProductLineProducts)
                return null;

            var filterCollection = new FilterValueViewModelCollection
            {
                Title = LocalizationConstants.Keyword.Brand.Localized(),
                Values = new List<FilterValueViewModel>()
            };

            foreach (var brand in requestResult.BrandFacets)
            {
                filterCollection.Values.Add(new FilterValueViewModel
                {
                    Id = brand.Id.ToString(),
                    Title = brand.Name,
                    IsSelected = brand.Selected,
                    FacetType = FacetType.BrandFacet
                });
            }

            // The same 6-value threshold as the other groups decides whether the expand/collapse
            // control appears.
            filterCollection.ExpandCollapseButtonVisible = filterCollection.Values.Count > 6;

            return new List<FilterValueViewModelCollection> { filterCollection };
        }

        /// <summary>
        /// Builds one product line group. It returns null when there is no result or no product
        /// line facets, and on product line lists.
        /// </summary>
        private List<FilterValueViewModelCollection> GetProductLinesFilters(GetProductCollectionResult requestResult, ProductListViewModelParameter.ProductListType listType)
        {
            if (requestResult == null || requestResult.ProductLineFacets.Count == 0 || listType == ProductListViewModelParameter.ProductListType.ShopBrandProductLineProducts)
                return null;

            var filterCollection = new FilterValueViewModelCollection
            {
                Title = LocalizationConstants.Keyword.ProductLine.Localized(),
                Values = new List<FilterValueViewModel>()
            };

            foreach (var productLine in requestResult.ProductLineFacets)
            {
                filterCollection.Values.Add(new FilterValueViewModel
                {
                    Id = productLine.Id.ToString(),
                    Title = productLine.Name,
                    IsSelected = productLine.Selected,
                    FacetType = FacetType.ProductLineFacet
                });
            }

            // Shares the more-than-6 rule, so 7 product lines show the expand/collapse control.
            filterCollection.ExpandCollapseButtonVisible = filterCollection.Values.Count > 6;

            return new List<FilterValueViewModelCollection> { filterCollection };
        }

        /// <summary>
        /// Returns an empty list, not null, when attribute facets are absent. Otherwise it builds
        /// one group per attribute type, each holding that type's values with their selected state.
        /// </summary>
        private List<FilterValueViewModelCollection> GetAttributeValueFilters(GetProductCollectionResult requestResult)
        {
            if (requestResult?.AttributeTypeFacets == null)
            {
                return new List<FilterValueViewModelCollection>();
            }

            // Types are sorted by Sort, then by display name, so two types that both have Sort 1
            // appear alphabetically. The Select is lazy, and the groups are only built by the
            // final ToList.
            var result = requestResult.AttributeTypeFacets.OrderBy(o => o.Sort).ThenBy(o => o.NameDisplay).ToList().Select(
                s =>
                {
                    var fc = new FilterValueViewModelCollection
                    {
                        Title = s.NameDisplay
                    };

                    var values = new List<FilterValueViewModel>();

                    // Values within a type are ordered by SortOrder, then by display text, with
                    // the same tie-break as the types.
                    foreach (var value in s.AttributeValueFacets.OrderBy(x => x.SortOrder).ThenBy(f => f.ValueDisplay))
                    {
                        var filter = new FilterValueViewModel
                        {
                            Id = value.AttributeValueId.ToString(),
                            Title = value.ValueDisplay,
                            IsSelected = value.Selected,
                            FacetType = FacetType.AttributeValueFacet
                        };

                        values.Add(filter);
                    }

                    fc.Values = values;
                    // An attribute type with more than 6 values gets the expand/collapse control,
                    // like the other groups.
                    fc.ExpandCollapseButtonVisible = fc.Values.Count > 6;

                    return fc;
                });

            return result.ToList();
        }
    }
}
