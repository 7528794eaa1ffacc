/*
 * Base view model for category list screens: Prepare stores the incoming category in
 * parentCategory, and Initialize restores the saved list or grid mode before calling
 * LoadCategories. LoadCategories asks the category service for that parent's children two levels
 * deep and publishes them through Categories. When a category is selected, SelectCategory opens
 * another subcategory screen or the product list. The choice depends on the category's children,
 * on whether this is the top-level screen, and on a further service query. Loading, titles and
 * subclasses all read parentCategory, which is null or has an empty Id for the root list.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Categories
{
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	using Jalnotec.Commerce.API.Models;
	using Jalnotec.Commerce.API.Services.Interfaces;
	using Jalnotec.Commerce.Core.Extensions;
	using Jalnotec.Commerce.Core.Helpers;
	using Jalnotec.Commerce.Core.Services;
	using Jalnotec.Commerce.Core.Services.Constants;
	using Jalnotec.Commerce.Core.Services.Interfaces;
	using Jalnotec.Commerce.Core.ViewModels.Products;

	using MvvmCross.Commands;
	using MvvmCross.Navigation;
	using MvvmCross.ViewModels;

	using Category = Jalnotec.Commerce.API.Models.Category;

	public class CategoryPageViewModelBase : ViewModelBase<Category>
	{
		protected readonly ICategoryService CategoryService;

		/// <summary>
		/// Category received through Prepare; a null value or Guid.Empty Id makes LoadCategories
		/// request the root level.
		/// </summary>
		protected Category parentCategory;

		private MvxAsyncCommand<Category> selectCategoryCommand;

		private MvxObservableCollection<Category> categories;

		/// <summary>
		/// The command is created on first access and the same instance is returned afterwards.
		/// </summary>
		public MvxAsyncCommand<Category> SelectCategoryCommand =>
			selectCategoryCommand ?? (selectCategoryCommand = new MvxAsyncCommand<Category>(SelectCategory));

		public MvxObservableCollection<Category> Categories
		{
			get => categories;
			set
			{
				categories = value;
				// Notification fires only when the whole collection is replaced, which
				// LoadCategories does on each successful load.
				RaisePropertyChanged(() => Categories);
			}
		}

		public CategoryPageViewModelBase(
			IWebsiteService websiteService,
			IAppConfigurationService appConfigurationService,
			ITrackingService trackingService,
			IClientService clientService,
			IDeviceService deviceService,
			INetworkService networkService,
			IPlatformService platformService,
			IMvxNavigationService navigationService,
			ICartLineService cartLineService,
			ICategoryService categoryService,
			ILocalStorageService localStorageService,
			ISettingsService settingsService) : base(
			websiteService,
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
			CategoryService = categoryService;
		}

		public override void Prepare(Category parameter)
		{
			parentCategory = parameter;
		}

		public override async Task Initialize()
		{
			await base.Initialize();

			HasOverflowMenu = true;

			// The stored integer is cast straight to the enum; 0 is treated as no saved preference
			// and becomes grid view.
			ListPresentationMode = (ListPresentationMode) localStorageService.LoadInt(ListPresentationModePreferenceKey);
			if ((int)ListPresentationMode == 0)
			{
				ListPresentationMode = ListPresentationMode.GridView;
			}

			// Loading runs last, so base initialisation and the presentation mode are in place
			// first.
			await LoadCategories();
		}

		public virtual async Task LoadCategories()
		{
			try
			{
				RefreshOnlineStatus();
				// An early return still runs the finally block, so IsLoading ends up false.
				if (SkipLoad)
				{
					return;
				}

				// For example, a null parent or one with Guid.Empty yields a null id (the root
				// list), and any other parent yields its own Id.
				var categoryId = parentCategory == null || parentCategory.Id == Guid.Empty ? null : (Guid?)parentCategory.Id;

				IsLoading = true;
				var loadedCategories = await CategoryService.GetCategoryList(categoryId, depth: 2);
				// A null result counts as a failed load: an offline message when offline,
				// otherwise an error popup, with Title and Categories left unchanged.
				if (loadedCategories == null)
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

				Title = parentCategory?.ShortDescription ?? LocalizationConstants.Keyword.Products.Localized();

				// An empty result keeps whatever Categories held before.
				if (loadedCategories.Count > 0)
				{
					ConfigureCategoryImages(loadedCategories);
					Categories = new MvxObservableCollection<Category>(loadedCategories);
				}
			}
			catch (System.Exception exception)
			{
				// Exceptions are reported to tracking and not rethrown, so callers awaiting this
				// method never see them.
				trackingService?.TrackException(exception);
			}
			finally
			{
				IsLoading = false;
			}
		}

		protected override void ReloadLocalization()
		{
			base.ReloadLocalization();

			// A category's own ShortDescription is kept; only the generic Products title is
			// re-localised.
			if (parentCategory?.ShortDescription == null)
			{
				Title = LocalizationConstants.Keyword.Products.Localized();
			}
		}

		protected override IToolMenu GetOverflowToolMenu()
		{
			var toolMenu = base.GetOverflowToolMenu();
			// The base menu's items are replaced rather than extended.
			toolMenu.Items = new List<IToolMenuItem>
			{
				new ToolMenuItem
			    {
				    // A check mark is appended to whichever mode is currently active.
				    Title = LocalizationConstants.Keyword.ListView.Localized() + (ListPresentationMode == ListPresentationMode.ListView ? " ✓" : string.Empty),
			        Action = ShowListView
			    },
				new ToolMenuItem
				{
				    Title = LocalizationConstants.Keyword.GridView.Localized() + (ListPresentationMode == ListPresentationMode.GridView ? " ✓" : string.Empty),
				    Action = ShowGridView
			    }
			};

			// The website entry appears only when a subclass supplies a non-null WebsitePath.
			if (WebsitePath != null)
			{
				toolMenu.Items.Add(
					new ToolMenuItem
					{
						Title = LocalizationConstants.Keyword.ViewOnWebsite.Localized(),
						Action = ViewOnWebsite,
					});
			}

			return toolMenu;
		}

		private void ConfigureCategoryImages(List<Category> loadedCategories)
		{
			foreach (var category in loadedCategories)
			{
				// Each path is rewritten in place through MakeImageUrl before the list is bound.
				category.SmallImagePath = category.SmallImagePath.MakeImageUrl();
			}
		}

		public async Task SelectCategory(Category category)
		{
			if (category == null)
			{
				return;
			}

			// A category whose loaded data already lists children goes to a subcategory screen
			// without another query.
			if (category.SubCategories != null && category.SubCategories.Count > 0)
			{
				await navigationService.Navigate<Category>(typeof(SubcategoryViewModel), category);
				return;
			}

			// Is on Top Categories Screen, just navigate to product list. 
			// This is because it loads by sending a 3rd number param to GetCategoryList which only returns 2 layers deep, 
			// so if it's clicked on the first list, we're assuming it's just the top two layers.
			if (this is TopCategoryViewModel)
			{
				var parameter = new ProductListViewModelParameter
				{
					ListType = ProductListViewModelParameter.ProductListType.CategoryProducts,
					Category = category,
				};

				await navigationService.Navigate<ProductListViewModelParameter>(typeof(ProductListViewModel), parameter);
				return;
			}

			// Otherwise children are fetched again; a null result is treated like an empty one, so
			// a failed fetch also leads to the product list.
			var loadedCategories = await CategoryService.GetCategoryList(category.Id, depth: 2);
			if (loadedCategories == null || loadedCategories.Count == 0)
			{
				// No more sub categories, navigate to the product list page
				var parameter = new ProductListViewModelParameter
				{
					ListType = ProductListViewModelParameter.ProductListType.CategoryProducts,
					Category = category,
				};

				await navigationService.Navigate<ProductListViewModelParameter>(typeof(ProductListViewModel), parameter);
				return;
			}
			
			// There are more categories, just navigate to sub list again for the selected sub category
			await navigationService.Navigate<Category>(typeof(SubcategoryViewModel), category);
		}
	}
}
