/*
 * Drives one product carousel widget: it configures a ProductSelectionViewModel from the widget
 * settings, decides whether cached data can be reused, and then fetches and shows the products.
 * Assigning Widget starts UpdateDataSource without awaiting it. That method builds
 * ProductSelectionViewModel on first use, copies the title, carousel type and first category into
 * it, and may look up a category name for the title. HasDataCached and
 * FetchProductsAndUpdateCarouselInfoByType both switch on the widget's CarouselType and use the
 * same query-parameter properties, so each cache check matches the query that follows.
 * loadProductList turns the products into list items and swaps them in only when their ids differ
 * from what is shown.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Products;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels.Widgets
{
	public class ProductCarouselWidgetViewModel : WidgetViewModel
	{
		/// <summary>
		/// Invoked with this instance when a fetch returns null or no products; Products is left
		/// untouched in that case, so any placeholders remain until the callback acts.
		/// </summary>
		public System.Action<ProductCarouselWidgetViewModel> OnNoProductsReturnedCallback { get; set; }

		/// <summary>
		/// Number of blank placeholder items shown on a first load while the real products are
		/// fetched.
		/// </summary>
		private const int NumberOfDummyLoadingFeatureProducts = 5;

		private readonly ILocatorService locatorService;
		private readonly IAppConfigurationService appConfigurationService;
		private readonly IProductService productService;
		private readonly IWebsiteService websiteService;
		private readonly ICategoryService categoryService;

		private ProductCarouselWidget widget;

		public ProductCarouselWidget Widget
		{
			get => widget;
			set
			{
				// Reassigning an equal widget does nothing unless that widget asks for a forced
				// reload, which avoids refetching when the same settings are bound again.
				if (widget != null && widget.Equals(value) && !widget.ShouldForceLoadData)
				{
					return;
				}

				widget = value;
				// The task is discarded, so the setter returns at once and the load finishes in
				// the background.
				_ = UpdateDataSource();
			}
		}

		/// <summary>
		/// Reruns only the fetch step, skipping the cache check and placeholders; Widget and
		/// ProductSelectionViewModel must already be set, since loadProductList dereferences both.
		/// </summary>
		public void fetchRecentlyViewProduct()
		{
			loadProductList();
		}

		private ProductSelectionViewModel productSelectionViewModel;

		public ProductSelectionViewModel ProductSelectionViewModel
		{
			get => productSelectionViewModel;
			set
			{
				this.productSelectionViewModel = value;
				this.RaisePropertyChanged(() => ProductSelectionViewModel);
			}
		}

		/// <summary>
		/// An empty SelectedCategoryIds gives a null CategoryId; HasFeaturedCategoryCache
		/// checks for empty before it builds these parameters.
		/// </summary>
		private ProductsQueryParameters FeaturedCategoryParameters => new ProductsQueryParameters
		{
			CategoryId = Widget?.SelectedCategoryIds?.Select(g => (Guid?)g).FirstOrDefault(),
			PageSize = Widget?.NumberOfProductsToDisplay,
			Expand = new List<string>
			{
				"pricing"
			}
		};

		/// <summary>
		/// Sets only the expand list, with no category or page size; it is used with
		/// GetProductsNoCache.
		/// </summary>
		private ProductsQueryParameters RecentlyViewedParameters => new ProductsQueryParameters
		{
			Expand = new List<string>
			{
				"pricing",
                "recentlyviewed",
				"brand"
			}
		};

		/// <summary>
		/// Built anew on each access from the current Widget. Categories are passed only when
		/// DisplayTopSellersFrom is Selected; otherwise TopSellersCategoryIds is null. The same
		/// shape serves both HasTopSellersCache and FetchTopSellersProducts.
		/// </summary>
		private ProductsQueryParameters TopSellersParameters => new ProductsQueryParameters
		{
			Filter = "topsellers"
			, TopSellersMaxResults = Widget?.NumberOfProductsToDisplay
			, TopSellersCategoryIds = Widget?.DisplayTopSellersFrom == TopSellersCategoriesSpan.Selected ? Widget?.SelectedCategoryIds?.Select(g => (Guid?)g).ToList() : null
			, MakeBrandUrls = false
			, Expand = new List<string>
			{
				"brand"
			}

		};

		public ProductCarouselWidgetViewModel(IMvxNavigationService navigationService,
											  ITrackingService trackingService,
											  ILocatorService locatorService,
											  IAppConfigurationService appConfigurationService,
											  IProductService productService,
											  ICategoryService categoryService,
											  IWebsiteService websiteService) : base(navigationService, trackingService)
		{
			this.locatorService = locatorService;
			this.appConfigurationService = appConfigurationService;
			this.productService = productService;
			this.websiteService = websiteService;
			this.categoryService = categoryService;
		}

		/// <summary>
		/// Creates the inner view model through the locator once; later widgets reuse that
		/// instance, so its Products survive a widget change until they are replaced.
		/// </summary>
		private void MakeProductSelectionViewModelIfNeeded()
		{
			if (productSelectionViewModel != null)
			{
				return;
			}

			ProductSelectionViewModel = locatorService.Construct<ProductSelectionViewModel>();
		}

		/// <summary>
		/// Each placeholder wraps a null product, so its Product id is null and IsUpdateData treats
		/// any real list as different and replaces the placeholders.
		/// </summary>
		private void PresentProductsListPlaceholders()
		{
			MvxObservableCollection<ProductListItemViewModel> productsTempList = new MvxObservableCollection<ProductListItemViewModel>();

			for (int i = 0; i < NumberOfDummyLoadingFeatureProducts; i++)
			{
				productsTempList.Add(new ProductListItemViewModel(null, appConfigurationService));
			}

			productSelectionViewModel.Products = productsTempList;
		}

		/// <summary>
		/// Marks loading, fetches by carousel type, then either reports no products or rewrites
		/// image paths, builds item view models and swaps them in. Pricing counts as disabled when
		/// the configuration returns null.
		/// </summary>
		private async void loadProductList()
		{
			try
			{
				productSelectionViewModel.IsLoading = true;

				var fetchedProducts = await FetchProductsAndUpdateCarouselInfoByType();
				if (fetchedProducts == null || fetchedProducts.Count == 0)
				{
					OnNoProductsReturnedCallback?.Invoke(this);
				}
				else
				{
					foreach (var product in fetchedProducts)
					{
						// Image paths are rewritten in place on the fetched Product objects before
						// they are wrapped.
						product.SmallImagePath = product.SmallImagePath.MakeImageUrl();
						product.LargeImagePath = product.LargeImagePath.MakeImageUrl();
					}

					bool? productPricingEnabled = await appConfigurationService.ProductPricingEnabled();
					var isProductPricingEnabled = productPricingEnabled.HasValue && productPricingEnabled.Value;

					var newData = new MvxObservableCollection<ProductListItemViewModel>();
					foreach (Product product in fetchedProducts)
					{
						ProductListItemViewModel productListItemViewModel = new ProductListItemViewModel(product, appConfigurationService)
						{
							ProductPricingEnabled = isProductPricingEnabled,
							                          PriceIsHidden = !Widget.DisplayPrice,
						                          };

						newData.Add(productListItemViewModel);
					}

					// Skipping the swap when the ids match keeps the current items and avoids
					// reloading real-time pricing for an unchanged list.
					if (IsUpdateData(
						this.productSelectionViewModel?.Products,
						newData))
					{
						productSelectionViewModel.Products = newData;
						productSelectionViewModel.LoadRealTimePricingIfNeeded();
					}
				}
			}
			finally
			{
				// The default fetch branch sets ProductSelectionViewModel to null, so it must be
				// checked again here before IsLoading is cleared.
				if (productSelectionViewModel != null)
				{
					productSelectionViewModel.IsLoading = false;
				}
			}
		}

		/// <summary>
		/// Compares by position on Product.Id only. Example: shown [A, B] and fetched [A, B] gives
		/// false; [A, B] against [B, A] or against three items gives true, as does any list when
		/// nothing is shown yet.
		/// </summary>
		private bool IsUpdateData(MvxObservableCollection<ProductListItemViewModel> currentlistProduct, MvxObservableCollection<ProductListItemViewModel> newlistProduct)
		{
			if (currentlistProduct == null || currentlistProduct.Count != newlistProduct.Count)
			{
				return true;
			}

			for (int i = 0; i < currentlistProduct.Count; i++)
			{
				if (currentlistProduct[i]?.Product?.Id != newlistProduct[i]?.Product?.Id)
				{
					return true;
				}
			}

			return false;
		}

		private async Task UpdateDataSource()
		{
			MakeProductSelectionViewModelIfNeeded();

			ProductSelectionViewModel.Title = Widget?.Title;

			if (Widget != null)
			{
				ProductSelectionViewModel.CarouselType = Widget.CarouselType;

				if (Widget.SelectedCategoryIds != null)
				{
					// FirstOrDefault gives Guid.Empty for an empty list, which the check below
					// uses to skip the category lookup.
					ProductSelectionViewModel.SelectedCategoryId = Widget.SelectedCategoryIds.FirstOrDefault();

					// A category name is looked up only for featured-category carousels without a
					// configured title; if the category is not found, the title becomes null.
					if (string.IsNullOrEmpty(ProductSelectionViewModel.Title)
						&& ProductSelectionViewModel.CarouselType == ProductCarouselType.FeaturedCategory)
					{
						if (!ProductSelectionViewModel.SelectedCategoryId.Equals(System.Guid.Empty))
						{
							Category category = await categoryService.GetCategory(ProductSelectionViewModel.SelectedCategoryId);

							ProductSelectionViewModel.Title = category?.ShortDescription;
						}
					}
				}
			}

			var hasDataCached = await HasDataCached();

            // Returns early only when the data is cached, no forced load is requested and products
            // are already shown; a cached carousel with no products yet still loads, but without
            // placeholders.
            if (!ShouldForceLoadData && hasDataCached)
            {
                if (productSelectionViewModel?.Products != null)
                {
                    return;
                }
            }

            // Only present placeholders on the very first load
            var isFirstTimeLoad = !hasDataCached && ProductSelectionViewModel.CarouselType != ProductCarouselType.RecentlyViewed;
            // RecentlyViewed always reports no cache, so excluding it here means that carousel
            // never shows placeholders.
            if (isFirstTimeLoad)
            {
				PresentProductsListPlaceholders();
            }

			loadProductList();
        }

		#region hasDataCached

		/// <summary>
		/// RecentlyViewed and unknown types always report no cache and are therefore always
		/// fetched; the other types need each of their caches present.
		/// </summary>
		private async Task<bool> HasDataCached()
		{
			switch (Widget.CarouselType)
			{
				case ProductCarouselType.FeaturedCategory:
					return await HasFeaturedCategoryCache();
				case ProductCarouselType.WebsiteCrossSell:
					return await HasWebCrossSellsCache();
				case ProductCarouselType.RecentlyViewed:
					return false;
				case ProductCarouselType.TopSellers:
					return await HasTopSellersCache();
				default:
					return false;
			}
		}

		/// <summary>
		/// True only when both the category and its product query are cached; with no selected
		/// categories it returns false before FeaturedCategoryParameters is built.
		/// </summary>
		private async Task<bool> HasFeaturedCategoryCache()
		{
			if (Widget?.SelectedCategoryIds == null || Widget.SelectedCategoryIds.Count == 0)
			{
				return false;
			}

			Guid selectedCategoryId = Widget.SelectedCategoryIds.First();

			var hasCategoryCache = await categoryService.HasCategoryCache(selectedCategoryId);

			var hasProductsCache = await productService.HasProductsCache(FeaturedCategoryParameters);

			var hasCategoryAndProductsCache = hasCategoryCache && hasProductsCache;

			return hasCategoryAndProductsCache;
		}

		private async Task<bool> HasWebCrossSellsCache()
		{
			var hasWebsiteCache = await websiteService.HasWebsiteCache();

			var hasWebsiteCrosssellsCache = await websiteService.HasWebsiteCrosssellsCache();

			var hasWebsiteAndWebsiteCrosssellsCache = hasWebsiteCache && hasWebsiteCrosssellsCache;

			return hasWebsiteAndWebsiteCrosssellsCache;
		}

		private async Task<bool> HasTopSellersCache()
		{
			return await productService.HasProductsCache(TopSellersParameters);
		}

		#endregion

		#region NetworkingForProducts

		/// <summary>
		/// An unknown carousel type clears ProductSelectionViewModel and returns null, which
		/// loadProductList handles as no products.
		/// </summary>
		private async Task<IList<Product>> FetchProductsAndUpdateCarouselInfoByType()
		{
			switch (Widget.CarouselType)
			{
				case ProductCarouselType.FeaturedCategory:
					return await FetchFeaturedCategoryProducts();
				case ProductCarouselType.TopSellers:
					return await FetchTopSellersProducts();
				case ProductCarouselType.RecentlyViewed:
					return await FetchRecentlyViewedProducts();
				case ProductCarouselType.WebsiteCrossSell:
					return await FetchWebsiteCrossSells();
				default:
					{
						ProductSelectionViewModel = null;
						return null;
					}
			}
		}

		private async Task<IList<Product>> FetchFeaturedCategoryProducts()
		{
			var getProductsQueryResult = await productService.GetProducts(FeaturedCategoryParameters);
			return getProductsQueryResult?.Products;
		}

		private async Task<IList<Product>> FetchTopSellersProducts()
		{
			var getProductsQueryResult = await productService.GetProducts(TopSellersParameters);
			return getProductsQueryResult?.Products;
		}

		/// <summary>
		/// Recently viewed products bypass the product cache, which matches HasDataCached reporting
		/// no cache for this type.
		/// </summary>
		private async Task<IList<Product>> FetchRecentlyViewedProducts()
		{
			var getProductsQueryResult = await productService.GetProductsNoCache(RecentlyViewedParameters);
			return getProductsQueryResult?.Products;
		}

		private async Task<IList<Product>> FetchWebsiteCrossSells()
		{
			var getWebsiteCrosssellsResult = await websiteService.GetWebsiteCrosssells();
			return getWebsiteCrosssellsResult?.Products;
		}

		#endregion
	}
}
