/*
 * Reads a JSON configuration file bundled as an embedded resource once, in the constructor, and
 * copies its values into read-only properties and private fallback fields. The async methods ask
 * the settings, session, website and authentication services for server-side values at call time,
 * and use the bundled values only when the server returns nothing. Several methods get product
 * settings by building a ViewModelBase through the MvvmCross IoC container. They then combine the
 * storefront access mode with the sign-in state. PrivacyPolicyUrl, TermsOfUseUrl and the primary
 * color stay unset until LoadRemoteSettings completes.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels;
using MvvmCross;
using MvvmCross.Plugin.Color;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.Services
{
	public class AppConfigurationService : ServiceBase, IAppConfigurationService
	{
		private readonly IWebsiteService websiteService;
		private readonly ISettingsService settingsService;
		private readonly ISessionService sessionService;
		private readonly IAuthenticationService authenticationService;

		/// <summary>
		/// Fixed at true; it is not read from the bundled configuration.
		/// </summary>
		public bool HasOrderHistory { get;  } = true;

		private const string TokenExConfigurationUrl = "/api/v1/tokenexconfig";
		private const string TokenExIFramePath = "mobilecreditcard";

		public string TokenExIFrameUrl
		{
			get
			{
				// A base URL that already ends in "/" gets the iframe path appended directly, and
				// any other base gets a "/" first, so the two never join with a doubled or missing
				// slash.
				var url = Client.Url.ToString();
				return url + (url.EndsWith("/") ? string.Empty : "/") + TokenExIFramePath;
			}
		}

		public string Domain { get; }
		public string SandboxDomain { get; }
		public bool ShouldUseStaticDomain { get; }
		public string AppCenterSecretiOS { get; }
		public string AppCenterSecretAndroid { get; }
		public bool FirebasePushNotificationsEnabled { get; }
		public bool AzurePushNotificationsEnabled { get; }
		public string ListenConnectionString { get; }
		public string NotificationHubName { get; }
		/// <summary>
		/// Set only by LoadRemoteSettings, so this is null until that call finds a website.
		/// </summary>
		public string PrivacyPolicyUrl { get; private set; }
		public string TermsOfUseUrl { get; private set; }
		/// <summary>
		/// Private fallbacks from the bundled file, returned by CheckoutUrl, HasCheckout and
		/// StartingCategoryForBrowsing when the server's mobile app settings are unavailable.
		/// </summary>
		private string checkoutUrlConfiguration;
		/// <summary>
		/// The true initializer is always replaced in the constructor by the bundled HasCheckout
		/// value.
		/// </summary>
		private bool hasCheckoutConfiguration = true;
		private string startingCategoryForBrowsing;
		public bool CustomPresentCustomMessageInChekoutOrderReview { get; private set; }
		public bool CustomDisplayBackfillMessage { get; private set; }
		public bool CustomRequireRequestedPickupDate { get; private set; }
		public bool CustomHaveJobAccountNumberInCheckoutPaymentDetails { get; private set; }
		public bool CustomHaveShipPartialOptionInCheckoutPaymentDetails { get; private set; }
		public bool CustomHaveStaticPaymentMethodInCheckoutPaymentDetails { get; private set; }
		public bool CustomUpdateAdditionalChildVariantInformation { get; private set; }
		public bool CustomHidePricingForVariantParentProducts { get; private set; }
		public bool CustomUseRealtimePricingForUnitOfMeasure { get; private set; }
		public bool CustomUseProductCodeForProductNumber { get; private set; }
		public bool CustomBackOrderWarning { get; private set; }
		public bool CustomPerWarehouseAvailabilityMessage { get; private set; }
		public bool CustomMinimumOrderRequiredMessage { get; private set; }
		public bool CustomUseDocumentDescriptionForName { get; private set; }
		public bool CustomHideCheckoutPromotionCode { get; private set; }
		public bool CustomHideCheckoutOrderNotes { get; private set; }
		public bool CustomDisplaySurcharges { get; private set; }

		/// <summary>
		/// Kept private because callers go through the async CustomHideShippingFulfillmentMethod,
		/// which also checks the bill-to terms code.
		/// </summary>
		private bool customHideShippingFulfillmentMethod;

		public AppConfigurationService(
			IWebsiteService websiteService,
			ISettingsService settingsService,
			IWarehouseService warehouseService,
			ISessionService sessionService,
			IClientService clientService,
			INetworkService networkService,
			ITrackingService trackingService,
			IAuthenticationService authenticationService,
			ICacheService cacheService) : base(clientService, networkService, trackingService, cacheService)
		{
			this.websiteService = websiteService;
			this.settingsService = settingsService;
			this.sessionService = sessionService;
			this.authenticationService = authenticationService;

			// The resource name is built from namespace parts, so renaming the Jalnotec, Commerce
			// or Core namespaces changes the name looked up and the bundled file would no longer
			// be found.
			using (var reader = new StreamReader(typeof(Resources).Assembly.GetManifestResourceStream($"{nameof(Jalnotec)}.{nameof(Commerce)}.{nameof(Core)}.Configuration.json")))
			{
				// The get-only properties can be assigned only here, so these values stay fixed
				// for the lifetime of the service.
				var configuration = JsonConvert.DeserializeObject<Configuration>(reader.ReadToEnd());
				ShouldUseStaticDomain = configuration.ShouldUseStaticDomain;
				Domain = configuration.Domain;
				SandboxDomain = configuration.SandboxDomain;
				AppCenterSecretiOS = configuration.AppCenterSecretiOS;
				AppCenterSecretAndroid = configuration.AppCenterSecretAndroid;
				hasCheckoutConfiguration = configuration.HasCheckout;
				checkoutUrlConfiguration = configuration.CheckoutUrl;
				startingCategoryForBrowsing = configuration.StartingCategoryForBrowsing;
				AzurePushNotificationsEnabled = configuration.AzurePushNotificationsEnabled;
				ListenConnectionString = configuration.ListenConnectionString;
				NotificationHubName = configuration.NotificationHubName;

				CustomPresentCustomMessageInChekoutOrderReview = configuration.CustomPresentCustomMessageInCheckoutOrderReview;
				CustomDisplayBackfillMessage = configuration.CustomDisplayBackfillMessage;
				CustomRequireRequestedPickupDate = configuration.CustomRequireRequestedPickupDate;
				CustomHaveJobAccountNumberInCheckoutPaymentDetails = configuration.CustomHaveJobAccountNumberInCheckoutPaymentDetails;
				CustomHaveShipPartialOptionInCheckoutPaymentDetails = configuration.CustomHaveShipPartialOptionInCheckoutPaymentDetails;
				CustomHaveStaticPaymentMethodInCheckoutPaymentDetails = configuration.CustomHaveStaticPaymentMethodInCheckoutPaymentDetails;
				CustomUpdateAdditionalChildVariantInformation = configuration.CustomUpdateAdditionalChildVariantInformation;
				CustomHidePricingForVariantParentProducts = configuration.CustomHidePricingForVariantParentProducts;
				customHideShippingFulfillmentMethod = configuration.CustomHideShippingFulfillmentMethod;
                CustomUseRealtimePricingForUnitOfMeasure = configuration.CustomUseRealtimePricingForUnitOfMeasure;
				CustomUseProductCodeForProductNumber = configuration.CustomUseProductCodeForProductNumber;

				CustomBackOrderWarning = configuration.CustomBackOrderWarning;
				CustomPerWarehouseAvailabilityMessage = configuration.CustomPerWarehouseAvailabilityMessage;
				CustomMinimumOrderRequiredMessage = configuration.CustomMinimumOrderRequiredMessage;
				CustomUseDocumentDescriptionForName = configuration.CustomUseDocumentDescriptionForName;
				CustomHideCheckoutPromotionCode = configuration.CustomHideCheckoutPromotionCode;
				CustomHideCheckoutOrderNotes = configuration.CustomHideCheckoutOrderNotes;
				CustomDisplaySurcharges = configuration.CustomDisplaySurcharges;
			}
		}

		/// <summary>
		/// When the website is null, the color and both URLs keep whatever values they already had.
		/// </summary>
		public async Task LoadRemoteSettings()
		{
			var website = await websiteService.GetWebsite();
			if (website != null)
			{
				// An empty or missing color resets to the default rather than keeping a previously
				// loaded color.
				AppColors.PrimaryColor = !string.IsNullOrEmpty(website.MobilePrimaryColor) ? MvxHexParser.ColorFromHexString(website.MobilePrimaryColor) : AppColors.DefaultPrimaryColor;
				PrivacyPolicyUrl = AddUrlSchemeIfNeeded(website.MobilePrivacyPolicyUrl);
				TermsOfUseUrl = AddUrlSchemeIfNeeded(website.MobileTermsOfUseUrl);
			}
		}

		/// <summary>
		/// True only when account settings enable warehouse pickup and the current session has a
		/// pickup warehouse. Null account settings or a null session give false.
		/// </summary>
		public async Task<bool> HasWillCall()
		{
			var accountSettings = await settingsService.GetAccountSettingsAsync();
			bool hasWillCall = false;

			if(accountSettings != null)
			{
				hasWillCall |= accountSettings.EnableWarehousePickup;
			}

			// The session is fetched only when pickup is enabled, which saves that call otherwise.
			if(hasWillCall)
			{
				var session = await sessionService.GetCurrentSession();
				hasWillCall &= session?.PickUpWarehouse != null;
			}

			return hasWillCall;
		}

		/// <summary>
		/// Whenever the mobile settings object exists, its HasCheckout wins, even when it is false.
		/// The bundled value applies only when the settings are null.
		/// </summary>
		public async Task<bool> HasCheckout()
		{
			var mobileSettings = await settingsService.GetMobileAppSettingAsync();

			if (mobileSettings != null)
			{
				return mobileSettings.HasCheckout;
			}
			else
			{
				return hasCheckoutConfiguration;
			}
		}

		/// <summary>
		/// The server value is returned as-is whenever mobile settings exist, even if that
		/// CheckoutUrl is null or empty.
		/// </summary>
		public async Task<string> CheckoutUrl()
		{
			var mobileSettings = await settingsService.GetMobileAppSettingAsync();

			if (mobileSettings != null)
			{
				return mobileSettings.CheckoutUrl;
			}
			else
			{
				return checkoutUrlConfiguration;
			}
		}

		/// <summary>
		/// A server id is used only when it is present and not Guid.Empty. Otherwise the bundled id
		/// applies, and a missing bundled id gives null. Both strings go through the Guid
		/// constructor, which throws on text that is not a valid GUID.
		/// </summary>
		public async Task<Guid?> StartingCategoryForBrowsing()
		{
			var mobileSettings = await settingsService.GetMobileAppSettingAsync();

			if (mobileSettings?.StartingCategoryForBrowsing != null)
			{
				var startingCategoryId = new Guid(mobileSettings.StartingCategoryForBrowsing);

				if (startingCategoryId != Guid.Empty)
				{
					return startingCategoryId;
				}
			}

			if (string.IsNullOrEmpty(startingCategoryForBrowsing))
			{
				return null;
			}

			return new Guid(startingCategoryForBrowsing);
		}

		public async Task<TokenExDto> GetTokenExConfiguration(string token = "")
		{
			// An empty token gives the bare endpoint path. Otherwise the token is appended as the
			// only query parameter.
			var tokenExConfigUrl = string.IsNullOrEmpty(token) ? TokenExConfigurationUrl : $"{TokenExConfigurationUrl}?token={token}";
			return await GetAsyncWithCachedResponse<TokenExDto>(tokenExConfigUrl);
		}

		private static string AddUrlSchemeIfNeeded(string urlString)
		{
			if (string.IsNullOrEmpty(urlString) ||
				urlString.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
				urlString.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				return urlString;
			}
			else
			{
				return Uri.UriSchemeHttp + "://" + urlString;
			}
		}

		/// <summary>
		/// Returns null when product settings are unavailable. Otherwise it returns CanSeePrices,
		/// cleared when the storefront requires sign-in to see prices and the user is not
		/// authenticated.
		/// </summary>
		public async Task<bool?> ProductPricingEnabled()
		{
			var productSettings = await Mvx.IoCProvider.IoCConstruct<ViewModelBase>().GetProductSettings().ConfigureAwait(false);

			if (productSettings != null)
			{
				var canSeePrices = productSettings.CanSeePrices;
				var isAuthenticated = await authenticationService.IsAuthenticatedAsync();
				// Example: CanSeePrices true and access SignInRequiredToAddToCartOrSeePrices gives
				// false for a guest and true once authenticated. Any other access mode leaves
				// CanSeePrices as it was.
				canSeePrices &= productSettings.StorefrontAccess != StorefrontAccessConstants.SignInRequiredToAddToCartOrSeePrices || isAuthenticated;
				return canSeePrices;
			}

			return null;
		}

		public async Task<bool?> AddToCartEnabled()
		{
			var productSettings = await Mvx.IoCProvider.IoCConstruct<ViewModelBase>().GetProductSettings().ConfigureAwait(false);

			if (productSettings != null)
			{
				var isAuthenticated = await authenticationService.IsAuthenticatedAsync();
				// && binds tighter than ||, so adding is allowed when the access mode is neither
				// sign-in-for-cart mode, or when the user is authenticated. For example,
				// SignInRequiredToAddToCart with a guest gives false.
				bool canAddToCart = productSettings.StorefrontAccess != StorefrontAccessConstants.SignInRequiredToAddToCart &&
					productSettings.StorefrontAccess != StorefrontAccessConstants.SignInRequiredToAddToCartOrSeePrices ||
					isAuthenticated;

				return canAddToCart;
			}

			return null;
		}

		/// <summary>
		/// Maps the two real-time flags to one enum value. InventoryIncludedWithPricing is read
		/// only when pricing and inventory are both real-time. For example, pricing on and
		/// inventory off gives RealTimePricingOnly, and both flags off gives
		/// NoRealTimePricingAndInventory.
		/// </summary>
		public async Task<RealTimeSupport?> GetRealtimeSupportType()
		{

			var ProductSettings = await Mvx.IoCProvider.IoCConstruct<ViewModelBase>().GetProductSettings().ConfigureAwait(false);
			if (ProductSettings == null)
			{
				return null;
			}
			var type = RealTimeSupport.NoRealTimePricingAndInventory;
			if (ProductSettings.RealTimePricing)
			{
				if (ProductSettings.RealTimeInventory)
				{
					if (ProductSettings.InventoryIncludedWithPricing)
					{
						type = RealTimeSupport.RealTimePricingWithInventoryIncluded;
					}
					else
					{
						type = RealTimeSupport.RealTimePricingAndInventory;
					}
				}
				else
				{
					type = RealTimeSupport.RealTimePricingOnly;
				}
			}
			else if (ProductSettings.RealTimeInventory)
			{
				type = RealTimeSupport.RealTimeInventory;
			}

			return type;
		}

		/// <summary>
		/// If Null, there is a error finding the setting, if true SignIn is Required to access commerce true or false
		/// </summary>
		/// <returns></returns>
		public async Task<bool?> IsSignInRequired()
		{
			try {
				var productSettings = await Mvx.IoCProvider.IoCConstruct<ViewModelBase>().GetProductSettings().ConfigureAwait(false);
				// Missing settings or a missing access mode give null. Any mode other than
				// "NoSignInRequired" counts as sign-in required.
				if(productSettings?.StorefrontAccess == null) {
					return null;
				}
				return productSettings.StorefrontAccess != "NoSignInRequired";
			} catch (Exception e) {
				// Failures are tracked and then reported as null, the same as missing settings, so
				// callers cannot tell the two apart.
				TrackingService.TrackException(e);
				return null;
			}
		}

		/// <summary>
		/// Returns false at once when the bundled flag is off, without touching the session.
		/// Otherwise it returns null when no session can be found, or the bill-to terms check.
		/// </summary>
		public async Task<bool?> CustomHideShippingFulfillmentMethod()
		{
			if (!customHideShippingFulfillmentMethod)
			{
				return false;
			}

			// The cached CurrentSession is preferred, so a fetch happens only when none is cached
			// yet.
			var session = sessionService.CurrentSession ?? await sessionService.GetCurrentSession();

			if (session == null)
			{
				return null;
			}

			return CustomHideShippingFulfillmentMethodByModel(session.BillTo);
		}

		/// <summary>
		/// True only when the model's "termsCode" property lowercases to "cod", so "COD" also
		/// matches. A null model, null properties or a missing key give false.
		/// </summary>
		public bool CustomHideShippingFulfillmentMethodByModel(BaseModel model)
		{
			string termsCodeString = null;
			model?.Properties?.TryGetValue("termsCode", out termsCodeString);

			if (termsCodeString == null)
			{
				return false;
			}

			return termsCodeString.ToLower() == "cod";
		}
	}
}
