/*
 * Top-level category screen that relies on the base class for loading, menus and selection. The
 * base SelectCategory checks for this type and sends categories without listed children straight
 * to the product list, without asking the service again. This screen keeps its own key for the
 * list or grid preference. Each time it appears, it tracks a plain screen-view event.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Categories
{
	using Jalnotec.Commerce.API.Models;
	using Jalnotec.Commerce.API.Services.Interfaces;
	using Jalnotec.Commerce.Core.Services;
	using Jalnotec.Commerce.Core.Services.Constants;
	using Jalnotec.Commerce.Core.Services.Interfaces;
	using MvvmCross.Navigation;

	using Category = Jalnotec.Commerce.API.Models.Category;

	public class TopCategoryViewModel : CategoryPageViewModelBase
	{
		protected override string ScreenName => AnalyticsConstants.ScreenNameTopCategories;

		/// <summary>
		/// The type name in the key keeps this screen's list or grid choice apart from the
		/// subcategory screen's.
		/// </summary>
		protected override string ListPresentationModePreferenceKey => $"{ListPresentationModePreferenceBaseKey}{typeof(TopCategoryViewModel)}";

		public TopCategoryViewModel(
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
			categoryService,
			localStorageService,
			settingsService)
		{
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();
			// Unlike the subcategory screen, the event carries no category properties.
			var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName);
			trackingService.TrackEvent(analyticsEvent);
		}
	}
}
