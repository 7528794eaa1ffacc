/*
 * Holds the site message strings: key strings that name messages, English fallback texts, and four
 * current values for the pricing and inventory messages. Keys and defaults are static readonly and
 * fixed once the type initializes. The four current values start as copies of their defaults, can
 * be reassigned by any code in the process, and ResetSiteMessageValues restores them. Most keys
 * have a default with a matching name, as NameAddToCartSuccess has DefaultValueAddToCartSuccess,
 * but some defaults have no key here, such as DefaultValueProductOutOfStock.
 */
using System.Collections.Generic;

namespace Jalnotec.Commerce.Core.Services.Constants
{
    /// <summary>
    /// Not a static class, but every member is static, so everything is reached through the type
    /// name and instances carry no state.
    /// </summary>
    public class SiteMessageConstants
    {
        /// <summary>
        /// From here to the default section the values are lookup keys, not display text. Each key
        /// is prefixed by its feature area, such as Cart_, Lists_, Pricing_, QuickOrder_,
        /// MobileApp_ or Rfq_.
        /// </summary>
        public static readonly string NameAddToCartSuccess = "Cart_ProductAddedToCart";
        public static readonly string NameAddToCartFail = "Cart_ProductCantBeAddedToCart";
        public static readonly string NameAddToCartAllProductsSuccess = "Cart_AllProductsAddedToCart";
        public static readonly string NameAddToCartQuantityAdjusted = "Cart_QuantityAdjusted";
        public static readonly string NameCartProductCannotBePurchased = "Cart_ProductsCannotBePurchased";
        public static readonly string NameCartNoPriceAvailableAtCheckout = "Cart_NoPriceAvailableAtCheckout";
        public static readonly string NameCartProductPromotionItem = "Cart_PromotionalItem";
        public static readonly string NameNoOrderLines = "Cart_NoOrderLines";
        /// <summary>
        /// Its default text carries two number placeholders; see DefaultValueTooManyQtyRequested.
        /// </summary>
        public static readonly string NameTooManyQtyRequested = "Cart_ToManyQtyRequested";
        /// <summary>
        /// This key shares the CreditCardInfo_ prefix with the card validation keys further down,
        /// though it reports a gateway condition rather than a field error.
        /// </summary>
        public static readonly string NamePCIRequestError = "CreditCardInfo_GatewayDown";
        /// <summary>
        /// Wish list keys. The two Items_ keys pair with defaults that read as sentence endings
        /// following a count.
        /// </summary>
        public static readonly string NameWishListNoProducts = "Lists_NoItemsInList";
        public static readonly string NameWishListInviteIsNotAvailable = "Lists_InviteIsNotAvailable";
        public static readonly string NameWishListItemsDiscontinuedAndRemoved = "Lists_Items_Discontinued_And_Removed";
        public static readonly string NameWishListItemsNotDisplayedDueRestrictions = "Lists_Items_Not_Displayed_Due_Restrictions";
        public static readonly string NameWishListNoListsFound = "Lists_NoListsFound";
        public static readonly string NameWishListNameRequired = "Lists_List_Name_Required";
        public static readonly string NameWishListProductAdded = "Lists_ProductAdded";
        /// <summary>
        /// These four keys name the only messages that also have mutable current values at the
        /// bottom of the class.
        /// </summary>
        public static readonly string NameRealTimePricingLoadFail = "RealTimePricing_PriceLoadFailed";
        public static readonly string NameRealTimeInventoryLoadFail = "RealTimeInventory_InventoryLoadFailed";
        public static readonly string NamePricingZeroPriceMessage = "Pricing_ZeroPriceMessage";
        public static readonly string NamePricingSignInForPrice = "Pricing_SignInForPrice";
        /// <summary>
        /// Quick order keys: instructions, plus three keys naming why a product cannot be quick
        /// ordered (configurable, styled, unavailable).
        /// </summary>
        public static readonly string NameQuickOrderInstructions = "QuickOrder_Instructions";
        public static readonly string NameProductNotFound = "Product_NotFound";
        public static readonly string NameQuickOrderCannotOrderConfigurable = "QuickOrder_CannotOrderConfigurable";
        public static readonly string NameQuickOrderCannotOrderStyled = "QuickOrder_CannotOrderStyled";
        public static readonly string NameQuickOrderCannotOrderUnavailable = "QuickOrder_ProductIsUnavailable";
        public static readonly string NameBrandLoadFail = "Brand_LoadFailure";
        /// <summary>
        /// Card form validation keys. The expiration date, month and year defaults further down
        /// have no matching key here.
        /// </summary>
        public static readonly string NameCreditCardInfoCardNumberInvalid = "CreditCardInfo_CardNumber_Invalid";
        public static readonly string NameCreditCardInfoCardNumberRequired = "CreditCardInfo_CardNumber_Required";
        public static readonly string NameCreditCardInfoCardHolderNameRequired = "CreditCardInfo_CardHolderName_Required";
        public static readonly string NameCreditCardInfoSecurityCodeInvalid = "CreditCardInfo_SecurityCode_Invalid";
        public static readonly string NameCreditCardInfoSecurityCodeRequired = "CreditCardInfo_SecurityCode_Required";
        public static readonly string NameAddressEmailInvalid = "AddressInfo_EmailAddress_Validation";
        public static readonly string NameDefaultCustomerSetFail = "DefaultCustomer_SetDefaultErrorMessage";
        public static readonly string NameDefaultCustomMessageInChekoutOrderReview = "Chekout_CustomReviewOrderMessage";
        /// <summary>
        /// Its default, DefaultCartLineBackfillMessage, is null rather than text.
        /// </summary>
        public static readonly string NameCartLineBackfillMessage = "GTS_InventoryAvailability";
        public static readonly string NameCheckoutRequestedDeliveryDateMessage = "Checkout_RequestedDeliveryDateInformation";
        public static readonly string NameCheckoutRequestedPickUpDateMessage = "Checkout_RequestedPickupDateInformation";
        public static readonly string NameCheckoutPaymentProfileExpiredMessage = "Checkout_PaymentProfileExpired";
        /// <summary>
        /// MobileApp_ keys for app-only screens and alerts: account, search, domain selection,
        /// sign-in agreement, connectivity, camera, server errors, warehouses and admin login.
        /// </summary>
        public static readonly string NameMobileAppAccountUnauthenticatedDescription = "MobileApp_Account_Unauthenticated_Description";
        public static readonly string NameMobileAppOrderConfirmationSuccessMessage = "MobileApp_OrderConfirmation_Success_Message";
        public static readonly string NameMobileAppSearchNoResults = "MobileApp_Search_No_Results";
        public static readonly string NameMobileAppSelectDomainDescription = "MobileApp_SelectDomain_Description";
        public static readonly string NameCartInsufficientInventoryAtCheckout = "Cart_InsufficientInventoryAtCheckout";
        /// <summary>
        /// Both cart inventory keys cover checkout and pickup stock shortfalls, and their defaults
        /// are full sentences.
        /// </summary>
        public static readonly string NameCartInsufficientPickupInventory = "Cart_InsufficientPickupInventory";
        public static readonly string NameMobileAppSignInAgreement = "MobileApp_SignIn_Agreement";
        public static readonly string NameMobileAppAlertNoInternet = "MobileApp_Alert_NoInternet";
        public static readonly string NameMobileAppAlertNoInternetDescription = "MobileApp_Alert_NoInternet_Description";
        public static readonly string NameMobileAppAlertCameraAcessDenied = "MobileApp_Alert_CameraAcess_Denied";
        public static readonly string NameMobileAppAlertCommunicationError = "MobileApp_Alert_Communication_Error";
        public static readonly string NameMobileAppNoWarehousesError = "MobileApp_Availability_No_Warehouses";
        public static readonly string NameMobileAppAdminLoginAdvertisingTitle = "MobileApp_Admin_Login_Advertising_Title";
        public static readonly string NameMobileAppAdminLoginAdvertisingDescription = "MobileApp_Admin_Login_Advertising_Description";
        public static readonly string NameMobileAppAdminLoginDescription = "MobileApp_Admin_Login_Description";
        public static readonly string NameDeleteCart = "Cart_DeleteCart";
        public static readonly string NameDealerLocatorLocationSearchLabel = "DealerLocator_LocationSearchLabel";
        public static readonly string NameDealerLocatorNoResultsMessage = "DealerLocator_NoResultsMessage";
        public static readonly string NameInvoiceNoResultsMessage = "InvoiceHistory_NoInvoiceHistoryMessage";
        public static readonly string NameSavedPaymentsNoResultsMessage = "SavedPayments_NoSavedPaymentsMessage";
        /// <summary>
        /// Quote and job keys. QuoteNotFoundMessage and NameQuoteMessageNotFound hold the same key
        /// string, so a lookup through either finds the same stored message, even though their
        /// defaults differ.
        /// </summary>
        public static readonly string JobQuoteNotFoundMessage = "Rfq_NoJobsMessage";
        public static readonly string QuoteNotFoundMessage = "Rfq_NoQuotesMessage";
        public static readonly string JobNameRequiredMessage = "Rfq_Job_Name_required";
        public static readonly string OrderApprovalRequiresQuoteMessage = "OrderApproval_RequiresQuoteMessage";
        public static readonly string NameQuoteLineNotFound = "Rfq_QuoteLine_NotFound";
        public static readonly string NameQuoteMessageNotFound = "Rfq_NoQuotesMessage";
        public static readonly string NameDeleteQuoteConfirmation = "Rfq_DeleteQuoteConfirmation";
        public static readonly string NameRfqNoExpirationDate = "Rfq_NoExpirationDate";
        public static readonly string NameRfqPastExpirationDate = "Rfq_PastExpirationDate";
        public static readonly string NameRfqUserIsRequired = "Rfq_UserIsRequired";
        /// <summary>
        /// Address form keys. Their defaults use the DefaultValueAddress prefix, e.g.
        /// DefaultValueAddressNameRequired for this key.
        /// </summary>
        public static readonly string NameAddressInfoNameRequired = "AddressInfo_Name_Required";
        public static readonly string NameAddressInfoEmailAddressRequired = "AddressInfo_EmailAddress_Required ";
        public static readonly string NameAddressInfoAddressOneRequired = "AddressInfo_AddressOne_Required";
        public static readonly string NameAddressInfoCountryRequired = "AddressInfo_Country_Required ";
        public static readonly string NameAddressInfoCityRequired = "AddressInfo_City_Required ";
        public static readonly string NameAddressInfoStateRequired = "AddressInfo_State_Required";
        public static readonly string NameAddressInfoZipRequired = "AddressInfo_Zip_Required";
        public static readonly string NameRfqQuoteOrderHeader = "Rfq_QuoteOrderHeader";
        /// <summary>
        /// Requisition and review-and-pay keys pair with
        /// DefaultRequisitionConfirmationSuccessMessage and
        /// DefaultReviewAndPay_NotEnoughInventoryInLocalWarehouse.
        /// </summary>
        public static readonly string NameRequisitionConfirmationSuccessMessage = "Requisition_Submitted";
        public static readonly string NameReviewAndPay_NotEnoughInventoryInLocalWarehouse = "ReviewAndPay_NotEnoughInventoryInLocalWarehouse";
        /// <summary>
        /// Pairs with DefaultNoVMIFoundMessage.
        /// </summary>
        public static readonly string VMINotFoundMessage = "NameVMINotFoundMessage";
        public static readonly string NameCustomProductHasSurcharges = "GUEST_Product_Has_Surcharges";

        //default
        public static readonly string DefaultValueAddToCartSuccess = "Product Added to Cart";
        /// <summary>
        /// English fallback texts, matched to the keys above by name. The fields use several
        /// prefixes: DefaultValue, Default and one Defalut.
        /// </summary>
        public static readonly string DefaultValueAddToCartFail = "Error Adding to Cart";
        public static readonly string DefaultValueAddToCartAllProductsSuccess = "Item(s) added to cart";
        /// <summary>
        /// No key field exists for this default; its wording differs from
        /// DefaultValueAddToCartAllProductsSuccess.
        /// </summary>
        public static readonly string DefaultValueAddToCartAllProductsFromList = "The requested products have been added to your cart.";
        public static readonly string DefaultValueAddToCartQuantityAdjusted = "The quantity added to the cart was changed due to rounding or minimum quantity rules.";
        public static readonly string DefaultValueCartProductCannotBePurchased = "Due to business rules some of the products in your cart cannot be purchased. Please contact support for more information or remove the products to proceed.";
        public static readonly string DefaultValueCartPromotionItem = "This is a promotional item";
        public static readonly string DefaultValueCartNoPriceAvailableAtCheckout = "Pricing not currently available - please save the order and try again later.";
        public static readonly string DefaultValueNoOrderLines = "There are no items in your cart.";
        /// <summary>
        /// Composite format with two items, each using the custom numeric format "0", which shows a
        /// whole number. Example: string.Format(DefaultValueTooManyQtyRequested, 3m, 10m) gives "3
        /// of 10 requested items are in stock.", and 2.6 would show as 3.
        /// </summary>
        public static readonly string DefaultValueTooManyQtyRequested = "{0:0} of {1:0} requested items are in stock.";
        public static readonly string DefaultValuePCIRequestErrorDefault = "We are unable to process cards at this time. Please try again in a few minutes.";
        public static readonly string DefaultValueWishListNoProducts = "Start adding items to your list.";
        public static readonly string DefaultValueWishListInviteIsNotAvailable = "This list is no longer available. Please contact the list owner.";
        /// <summary>
        /// This and the next text begin with "item(s)" in lower case and read as the tail of a
        /// sentence, e.g. "2 item(s) have been discontinued and removed from the list."
        /// </summary>
        public static readonly string DefaultValueWishListItemsDiscontinuedAndRemoved = "item(s) have been discontinued and removed from the list.";
        public static readonly string DefaultValueWishListItemsNotDisplayedDueRestrictions = "item(s) could not be displayed due to product restrictions.";
        public static readonly string DefaultValueWishListNoListsFound = "You do not have any lists.";
        public static readonly string DefaultValueWishListNameRequired = "List Name is required";
        public static readonly string DefaultValueWishListProductAdded = "Product successfully added to your list.";
        public static readonly string DefaultValueRealTimePricingLoadFail = "Price Not Available";
        public static readonly string DefaultValueRealTimeInventoryLoadFail = "Inventory Not Available";
        public static readonly string DefaultValuePricingZeroPriceMessage = "Call For Pricing";
        /// <summary>
        /// ValuePricingSignInForPrice starts from this value and is reset to it.
        /// </summary>
        public static readonly string DefaultValuePricingSignInForPrice = string.Empty;
        public static readonly string DefaultValueQuickOrderInstructions = "To add an item to your quick order form, search by keyword or item # then click on the item.";
        /// <summary>
        /// DefaultValueProductOutOfStock on the next line has no key field in this class.
        /// </summary>
        public static readonly string DefaultValueProductNotFound = "Products not found";
        public static readonly string DefaultValueProductOutOfStock = "There are product(s) out of stock";
        /// <summary>
        /// {0} takes the count, e.g. string.Format(DefaultValueProductDiscontinued, 2) gives "There
        /// are 2 item(s) on this list have been discontinued. ...".
        /// </summary>
        public static readonly string DefaultValueProductDiscontinued = "There are {0} item(s) on this list have been discontinued. Would you like to remove the items from the list?";
        public static readonly string DefaultValueBrandLoadFail = "Brand Not Available";
        /// <summary>
        /// Card validation texts. The four expiration texts that follow have no matching key
        /// fields.
        /// </summary>
        public static readonly string DefaultValueCreditCardInfoCardNumberInvalid = "Credit card number is invalid.";
        public static readonly string DefaultValueCreditCardInfoCardNumberRequired = "Credit card number is required.";
        public static readonly string DefaultValueCreditCardInfoCardHolderNameRequired = "Cardholder name is required.";
        public static readonly string DefaultValueCreditCardInfoSecurityCodeInvalid = "Security code is invalid.";
        public static readonly string DefaultValueCreditCardInfoSecurityCodeRequired = "Security code is required.";
        public static readonly string DefaultValueCreditCardInfoExpirationDateInvalid = "Expiration date is invalid.";
        public static readonly string DefaultValueCreditCardInfoExpirationDateRequired = "Expiration date is required.";
        public static readonly string DefaultValueCreditCardInfoExpirationMonthRequired = "Expiration month is required.";
        public static readonly string DefaultValueCreditCardInfoExpirationYearRequired = "Expiration year is required.";
        /// <summary>
        /// Address validation texts. DefaultValueAddressRequired has no matching key, unlike the
        /// others in this group.
        /// </summary>
        public static readonly string DefaultValueAddressNameRequired = "Name is required.";
        public static readonly string DefaultValueAddressRequired = "Address is required.";
        public static readonly string DefaultValueAddressAddressOneRequired = "Address One is required.";
        public static readonly string DefaultValueAddressCountryRequired = "Country is required.";
        public static readonly string DefaultValueAddressCityRequired = "City is required.";
        public static readonly string DefaultValueAddressStateRequired = "State is required.";
        public static readonly string DefaultValueAddressZipRequired = "Zip is required.";
        public static readonly string DefaultValueAddressEmailRequired = "Email Address is required.";
        public static readonly string DefaultValueAddressEmailInvalid = "Email Address is invalid.";
        public static readonly string DefaultValueDefaultCustomerSetFail = "Failed setting default customer.";
        public static readonly string DefaultValueCustomMessageInChekoutOrderReview = "UPS shipping charges, when applicable, will be incurred upon shipment of items.";
        /// <summary>
        /// This default is null, so code reading it gets no text, and calling a string method on it
        /// throws NullReferenceException.
        /// </summary>
        public static readonly string DefaultCartLineBackfillMessage = null;
        public static readonly string DefaultValueQuickOrderCannotOrderConfigurable = "Cannot quick order configurable products.";
        public static readonly string DefaultValueQuickOrderCannotOrderStyled = "Product requires styling.";
        public static readonly string DefaultValueQuickOrderCannotOrderUnavailable = "Product is unavailable.";
        public static readonly string DefaultValueCheckoutRequestedDeliveryDateMessage = "This date is only a request and may not be fulfilled.";
        public static readonly string DefaultValueCheckoutRequestedPickUpDateMessage = "Please be aware that this date is a request and cannot be guaranteed.";
        public static readonly string DefaultValueCheckoutPaymentProfileExpiredMessage = "Card expired. Update information or choose a different card.";
        public static readonly string DefalutMobileAppAccountUnauthenticatedDescription = "To view previous orders, lists, and other features, please sign in to your account.";
        public static readonly string DefaultMobileAppOrderConfirmationSuccessMessage = "Your order has been placed. Thank you.";
        public static readonly string DefaultMobileAppSearchNoResults = "Your search returned no results.";
        /// <summary>
        /// One string holding three paragraphs separated by \n\n line breaks, with no key field in
        /// this class.
        /// </summary>
        public static readonly string DefaultMobileAppLaunchAppDescription = "This app enables Dalnonix customers to easily access their B2B Commerce application.\n\nIf you’re new to Dalnonix and would like access to the mobile app version of your storefront, visit our website.\n\nSign in below if you are an existing customer.";
        public static readonly string DefaultMobileAppSelectDomainDescription = "Enter Store URL";
        public static readonly string DefaultCartInsufficientInventoryAtCheckout = "Some of the item quantities in your cart are low in stock. Please adjust quantities before proceeding to checkout.";
        public static readonly string DefaultCartInsufficientPickupInventory = "Please review the items not available for pick up.";
        /// <summary>
        /// {0} and {1} fill in order, e.g. string.Format(DefaultMobileAppSignInAgreement, "Terms",
        /// "Privacy Policy") gives "By logging in, you agree to the Terms and Privacy Policy".
        /// </summary>
        public static readonly string DefaultMobileAppSignInAgreement = "By logging in, you agree to the {0} and {1}";
        public static readonly string DefaultMobileAppAlertNoInternet = "No Internet Connection";
        public static readonly string DefaultMobileAppAlertNoInternetDescription = "Please connect to a wifi network or a mobile data connection to continue.";
        public static readonly string DefaultMobileAppAlertCameraAcessDenied = "Access to camera has been denied. Please go to settings to enable access.";
        public static readonly string DefaultMobileAppAlertCommunicationError = "There was an error communicating with the server.";
        public static readonly string DefaultMobileAppNoWarehousesError = "No warehouses available.";
        public static readonly string DefaultMobileAppAdminLoginAdvertisingTitle = "Welcome to your test enviroment";
        /// <summary>
        /// Also holds multiple paragraphs separated by \n\n inside a single string.
        /// </summary>
        public static readonly string DefaultMobileAppAdminLoginAdvertisingDescription = "Looks like you’re testing out your new mobile app!\n\nUse this app to preview how your storefront will behave inside a dedicated mobile app.\n\nAlso, admins can preview their live changes made in the CMS by enabling CMS preview mode.";
        public static readonly string DefaultMobileAppAdminLoginDescription = "Use your commerce admin login here to preview changes made in their mobile CMS.";
        public static readonly string DefaultValueDeleteCartFail = "Failed to delete Cart";
        public static readonly string DefaultDealerLocatorLocationSearchLabel = "Zip/Postal Code or City, State/Province or Country:";
        public static readonly string DefaultDealerLocatorNoResultsMessage = "No results found, please search again.";
        public static readonly string DefaultSavedPaymentNoResultsMessage = "There are no saved payments.";
        public static readonly string DefaultInvoiceNoResultsMessage = "There are no invoice.";
        /// <summary>
        /// EmailFromRequired and EmailToRequired have neither the Default prefix nor key fields,
        /// unlike the rest of this section.
        /// </summary>
        public static readonly string EmailFromRequired = "Email From is required.";
        public static readonly string EmailToRequired = "Email To is required.";
        /// <summary>
        /// Quote, job and expiration texts paired with the Rfq_ keys above. Quote-not-found and
        /// quote-message-not-found have different texts although their keys match.
        /// </summary>
        public static readonly string DefaultNoQuotesFoundMessage = "No quotes found";
        public static readonly string DefaultNoJobQuotesFoundMessage = "No jobs found";
        public static readonly string DefaultJobNameRequiredMessage = "Job Name is required to create a Quote.";
        public static readonly string DefaultOrderApprovalRequiresQuoteMessage = "Items in your cart require quotes and cannot be submitted for approval. Quoted items will stay in your cart until your order approval has been submitted.";
        public static readonly string DefaultValueQuoteLineNotFound = "The quote line requested cannot be found.";
        public static readonly string DefaultValueQuoteMessageNotFound = "The quote message cannot be found.";
        public static readonly string DefaultDeleteQuoteConfirmation = "Are you sure you want to delete this quote?";
        public static readonly string DefaultValueRfqNoExpirationDate = "Please enter an expiration date.";
        /// <summary>
        /// A question rather than an error, so it suits a confirm step before submitting.
        /// </summary>
        public static readonly string DefaultValueRfqPastExpirationDate = "Expiration date is in the past, are you sure you want to submit the quote?";
        public static readonly string DefaultValueRfqUserIsRequired = "User is required to create a Quote.";
        public static readonly string DefaultValueRfqQuoteOrderHeader = "This quote will replace any item quotes you may have already priced.";        
        public static readonly string DefaultRequisitionConfirmationSuccessMessage = "Your requisition has been submitted for approval";
        public static readonly string DefaultReviewAndPay_NotEnoughInventoryInLocalWarehouse = "Your order contains one or more items on backorder. For the delivery of back-ordered items, please allow 3 to 5 business days. Your branch representative will contact you when back ordered items are ready.";
        public static readonly string DefaultNoVMIFoundMessage = "No VMI found";
        public static readonly string DefaultCustomProductHasSurcharges = "This product has surcharges";

        //current
        public static string ValueRealTimePricingLoadFail = DefaultValueRealTimePricingLoadFail;
        /// <summary>
        /// Together with ValueRealTimePricingLoadFail just above, these four are the only fields
        /// that are not readonly. They take their defaults when the type initializes, are shared by
        /// all code in the process, and keep any assignment until reassigned or reset.
        /// </summary>
        public static string ValueRealTimeInventoryLoadFail = DefaultValueRealTimeInventoryLoadFail;
        public static string ValuePricingZeroPriceMessage = DefaultValuePricingZeroPriceMessage;
        public static string ValuePricingSignInForPrice = DefaultValuePricingSignInForPrice;

        /// <summary>
        /// Restores all four current values to their defaults, undoing any run-time assignment.
        /// Keys and defaults need no reset because readonly fields cannot change after
        /// initialization.
        /// </summary>
        public static void ResetSiteMessageValues()
        {
            ValueRealTimePricingLoadFail = DefaultValueRealTimePricingLoadFail;
            ValueRealTimeInventoryLoadFail = DefaultValueRealTimeInventoryLoadFail;
            ValuePricingZeroPriceMessage = DefaultValuePricingZeroPriceMessage;
            ValuePricingSignInForPrice = DefaultValuePricingSignInForPrice;
        }
    }
}
