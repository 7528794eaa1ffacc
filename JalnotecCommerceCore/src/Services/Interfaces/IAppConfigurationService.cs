/*
 * Declares the app's configuration surface. Fixed settings such as domains, secrets, URLs and
 * feature flags are exposed as properties, while other settings come back from async methods. The
 * many Custom flags switch optional behaviors; for example, CustomUseProductCodeForProductNumber
 * is read by the product number visibility converter. Several async getters return nullable
 * results, so a caller can get null rather than true, false or an enum value.
 */
namespace Jalnotec.Commerce.Core.Services.Interfaces
{
    using Jalnotec.Commerce.API.Models;
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Says which of pricing and inventory are fetched in real time. The numeric values are
    /// explicit, so renumbering would change any value stored or compared as an integer.
    /// </summary>
    public enum RealTimeSupport
    {
        NoRealTimePricingAndInventory = 0,
        RealTimePricingOnly = 1,
        RealTimePricingWithInventoryIncluded = 2,
        RealTimePricingAndInventory = 3,
        RealTimeInventory = 4,
    }

    public interface IAppConfigurationService
    {
        #region Properties

        string Domain { get; }

        string SandboxDomain { get; }

        bool ShouldUseStaticDomain { get; }
        string AppCenterSecretiOS { get; }

        string TokenExIFrameUrl { get; }

        string AppCenterSecretAndroid { get; }

        bool HasOrderHistory { get; }

        string PrivacyPolicyUrl { get; }

        string TermsOfUseUrl { get; }

        bool AzurePushNotificationsEnabled { get; }

        bool FirebasePushNotificationsEnabled { get; }

        string ListenConnectionString { get; }

        string NotificationHubName { get; }

        bool CustomPresentCustomMessageInChekoutOrderReview { get; }

        bool CustomDisplayBackfillMessage { get; }

        bool CustomRequireRequestedPickupDate { get; }

        bool CustomHaveJobAccountNumberInCheckoutPaymentDetails { get; }

        bool CustomHaveShipPartialOptionInCheckoutPaymentDetails { get; }

        bool CustomHaveStaticPaymentMethodInCheckoutPaymentDetails { get; }

        bool CustomUpdateAdditionalChildVariantInformation { get; }

        bool CustomHidePricingForVariantParentProducts { get; }

        bool CustomUseRealtimePricingForUnitOfMeasure { get; }

        bool CustomUseProductCodeForProductNumber { get; }

        bool CustomBackOrderWarning { get; }

        bool CustomPerWarehouseAvailabilityMessage { get; }

        bool CustomMinimumOrderRequiredMessage { get; }

        bool CustomUseDocumentDescriptionForName { get; }

        bool CustomDisplaySurcharges { get; }
        #endregion

        #region Methods

        Task LoadRemoteSettings();

        Task<bool> HasWillCall();

        Task<bool> HasCheckout();

        Task<string> CheckoutUrl();

        Task<Guid?> StartingCategoryForBrowsing();

        /// <summary>
        /// token defaults to an empty string, so callers may omit it.
        /// </summary>
        Task<TokenExDto> GetTokenExConfiguration(string token = "");

        Task<bool?> ProductPricingEnabled();

        Task<bool?> AddToCartEnabled();

        /// <summary>
        /// A null result is distinct from NoRealTimePricingAndInventory, which is the value 0.
        /// </summary>
        Task<RealTimeSupport?> GetRealtimeSupportType();

        Task<bool?> IsSignInRequired();

        Task<bool?> CustomHideShippingFulfillmentMethod();

        /// <summary>
        /// Synchronous variant that decides from a given BaseModel, beside the async
        /// CustomHideShippingFulfillmentMethod.
        /// </summary>
        bool CustomHideShippingFulfillmentMethodByModel(BaseModel model);

        /// <summary>
        /// These two flags are properties even though they sit in the Methods region.
        /// </summary>
        bool CustomHideCheckoutPromotionCode { get; }

        bool CustomHideCheckoutOrderNotes { get; }
        #endregion
    }
}
