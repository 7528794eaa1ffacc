/*
 * Subcategory screen that adds a banner image, banner text, a text colour and a column count to
 * the base category list. LoadCategories sets the banner image before the base load, and sets the
 * text, colour and banner height after it. ViewAppeared logs a screen-view event carrying the
 * parent category's Id and Name. LoadCategories, ViewAppeared and WebsitePath read parentCategory
 * without a null check, so this screen needs a category from Prepare. The column count is decided
 * once, at construction.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Categories
{
	using System.Threading.Tasks;

	using Jalnotec.Commerce.API.Models;
	using Jalnotec.Commerce.API.Services.Interfaces;
	using Jalnotec.Commerce.Core.Extensions;
	using Jalnotec.Commerce.Core.Services;
	using Jalnotec.Commerce.Core.Services.Constants;
	using Jalnotec.Commerce.Core.Services.Interfaces;
	using MvvmCross.Navigation;
	using MvvmCross.Plugin.Color;

	using Category = Jalnotec.Commerce.API.Models.Category;

	public class SubcategoryViewModel : CategoryPageViewModelBase
	{
		protected override string ScreenName => AnalyticsConstants.ScreenNameCategory;

		/// <summary>
		/// Used by HeroTextColor whenever no colour has been set or the set colour is empty.
		/// </summary>
		private readonly System.Drawing.Color defaultTextColor = AppColors.DarkGrayTextColor;

		private int heroImageHeight;
		private int columnNumber = 3;
		private bool hasHeroImage;
		private string heroImage;
		private string heroImagePrimaryText;
		private string heroImageSecondaryText;
		private string heroTextAlignment;
		private System.Drawing.Color heroTextColor;

		/// <summary>
		/// The key includes the type name, so this screen and the top-level screen save separate
		/// list or grid choices.
		/// </summary>
		protected override string ListPresentationModePreferenceKey => $"{ListPresentationModePreferenceBaseKey}{typeof(SubcategoryViewModel)}";

		public int HeroImageHeight
		{
			get => heroImageHeight;
			set
			{
				heroImageHeight = value;
				RaisePropertyChanged(() => HeroImageHeight);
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

		public bool HasHeroImage
		{
			get => hasHeroImage;
			set
			{
				hasHeroImage = value;
				RaisePropertyChanged(() => HasHeroImage);
			}
		}

		public string HeroImage
		{
			get => heroImage;
			set
			{
				heroImage = value;
				RaisePropertyChanged(() => HeroImage);
			}
		}

		public string HeroImagePrimaryText
		{
			get => heroImagePrimaryText;
			set
			{
				heroImagePrimaryText = value;
				RaisePropertyChanged(() => HeroImagePrimaryText);
			}
		}

		public string HeroImageSecondaryText
		{
			get => heroImageSecondaryText;
			set
			{
				heroImageSecondaryText = value;
				RaisePropertyChanged(() => HeroImageSecondaryText);
			}
		}

		public string HeroTextAlignment
		{
			get => heroTextAlignment;
			set
			{
				heroTextAlignment = value;
				RaisePropertyChanged(() => HeroTextAlignment);
			}
		}

		public System.Drawing.Color HeroTextColor
		{
			// An empty colour falls back to the dark gray default.
			get => heroTextColor.IsEmpty ? defaultTextColor : heroTextColor;
			set
			{
				heroTextColor = value;
				RaisePropertyChanged(() => HeroTextColor);
			}
		}

		/// <summary>
		/// The base overflow menu shows the website entry only when this path is non-null.
		/// </summary>
		protected override string WebsitePath => parentCategory.Path;

		public SubcategoryViewModel(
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
			// Columns depend on device state at construction and are not recalculated afterwards.
			SetColumns();
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();

			// Track event when subcategory screen is viewed
			var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName)
				.WithProperty(AnalyticsConstants.EventPropertyReferenceId, parentCategory.Id.ToString())
				.WithProperty(AnalyticsConstants.EventPropertyReferenceName, parentCategory.Name);

			trackingService.TrackEvent(analyticsEvent);
		}

		public override async Task LoadCategories()
		{
			// HasHeroImage is only ever set to true here; a category without a banner URL leaves
			// it at its previous value.
			if (!string.IsNullOrEmpty(parentCategory.MobileBannerImageUrl))
			{
				HeroImage = parentCategory.MobileBannerImageUrl.MakeImageUrl();
				HasHeroImage = true;
			}

			await base.LoadCategories();

			HeroImagePrimaryText = parentCategory.MobilePrimaryText;
			HeroImageSecondaryText = parentCategory.MobileSecondaryText;
			HeroTextAlignment = parentCategory.MobileTextJustification;

			// The parsed colour goes through HeroTextColor, whose getter substitutes the default
			// if it is empty.
			HeroTextColor = MvxHexParser.ColorFromHexString(parentCategory.MobileTextColor);

			// The height is computed after HasHeroImage has been decided, so it matches whether a
			// banner is shown.
			SetHeroImageSize();
		}

		private void SetColumns()
		{
			ColumnNumber = 3;

			// Only a tablet in landscape gets 4 columns; every other case, including a null device
			// service, keeps 3.
			if (deviceService != null &&
				deviceService.IsTablet &&
				deviceService.IsLandscape)
			{
				ColumnNumber = 4;
			}
		}

		private void SetHeroImageSize()
		{
			// Without a device service, HeroImageHeight keeps its previous value.
			if (deviceService == null)
			{
				return;
			}

			// For example, a banner on iOS gives 136, a banner on other platforms 140, and no
			// banner 0.
			HeroImageHeight = HasHeroImage
				? deviceService.IsIOS ? 136 : 140
				: 0;
		}
	}
}
