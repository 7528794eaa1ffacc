/*
 * Holds application settings as plain get/set properties with no logic of its own. They cover app
 * secrets, API domains, checkout and browsing options, on/off switches for two push-notification
 * providers, and boolean customization switches grouped by feature area. Nothing here validates or
 * supplies defaults, so each property keeps its type's default (false or null) until something
 * assigns it.
 */
namespace Jalnotec.Commerce.Core.Services
{
    #region Using Directives

    #endregion


    /// <summary>
    /// Internal, so only code in the same assembly can see or set these values.
    /// </summary>
    internal class Configuration
    {
        #region General

        /// <summary>
        /// Sits beside the Domain and SandboxDomain strings, but nothing in this class links them,
        /// so the code that reads these values decides how they combine.
        /// </summary>
        public bool ShouldUseStaticDomain { get; set; }

        public string AppCenterSecretiOS { get; set; }

        public string AppCenterSecretAndroid { get; set; }

        #endregion

        #region Api

        public string Domain { get; set; }

        public string SandboxDomain { get; set; }

        #endregion

        #region Checkout

        /// <summary>
        /// HasCheckout and CheckoutUrl are independent here; a true flag does not guarantee a
        /// non-null URL.
        /// </summary>
        public bool HasCheckout { get; set; }

        public string CheckoutUrl { get; set; }

        #endregion

        #region Browsing

        public string StartingCategoryForBrowsing { get; set; }

        #endregion

        /* Push Notifications*/
        #region Azure
        public bool AzurePushNotificationsEnabled { get; set; }

        public string ListenConnectionString { get; set; }

        public string NotificationHubName { get; set; }


        #endregion

        /* Push Notifications*/
        #region Firebase
        public bool FirebasePushNotificationsEnabled { get; set; }

        #endregion

        #region Customizations

        #region Checkout

        /// <summary>
        /// Each customization switch below defaults to false, so its behaviour stays off unless a
        /// value is assigned.
        /// </summary>
        public bool CustomPresentCustomMessageInCheckoutOrderReview { get; set; }

        public bool CustomDisplayBackfillMessage { get; set; }

        public bool CustomRequireRequestedPickupDate { get; set; }

        public bool CustomHaveJobAccountNumberInCheckoutPaymentDetails { get; set; }

        public bool CustomHaveShipPartialOptionInCheckoutPaymentDetails { get; set; }

        public bool CustomHaveStaticPaymentMethodInCheckoutPaymentDetails { get; set; }

        public bool CustomUpdateAdditionalChildVariantInformation { get; set; }

        public bool CustomHidePricingForVariantParentProducts { get; set; }

        #endregion

        #region Shipping

        public bool CustomHideShippingFulfillmentMethod { get; set; }

        #endregion

        #region Product

        public bool CustomUseRealtimePricingForUnitOfMeasure { get; set; }

        public bool CustomUseProductCodeForProductNumber { get; set; }

        #endregion

        #region Availability

        public bool CustomBackOrderWarning { get; set; }

        public bool CustomPerWarehouseAvailabilityMessage { get; set; }

        public bool CustomMinimumOrderRequiredMessage { get; set; }

        #endregion

        #region Documents

        public bool CustomUseDocumentDescriptionForName { get; set; }

        #endregion

        #region Cart

        public bool CustomHideCheckoutPromotionCode { get; set; }

        public bool CustomHideCheckoutOrderNotes { get; set; }

        #endregion

        #region Gas

        public bool CustomDisplaySurcharges { get; set; }

        #endregion

        #endregion
    }
}
