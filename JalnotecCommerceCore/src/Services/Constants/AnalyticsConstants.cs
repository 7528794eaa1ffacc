/*
 * Groups three kinds of fixed analytics strings into regions: event names, keys for the values
 * attached to an event, and screen names, each region sorted by constant name rather than by
 * value. Every member is a const string, so C# copies its value into each calling assembly when
 * that assembly is built, and a changed value reaches those callers only after they are rebuilt.
 * Values are unique within each region, and no property key repeats an event or screen name, but
 * two event names are also used as screen names.
 */
namespace Jalnotec.Commerce.Core.Services.Constants
{
    /// <summary>
    /// Names sent with analytics events: the event names, the property keys that go with them and
    /// the screen names. Values are readable snake_case, so they group well in the analytics
    /// console; changing a value starts a new series there.
    /// </summary>
    public static class AnalyticsConstants
    {
        #region Event names

        /// <summary>
        /// Most names here are the value in PascalCase after the Event prefix, as with
        /// add_list_to_cart; the two exceptions are marked below.
        /// </summary>
        public const string EventAddListToCart = "add_list_to_cart";
        public const string EventAddPaymentInfo = "add_payment_info";
        /// <summary>
        /// Shares no value with add_list_to_cart above, so the two are counted as separate series
        /// even though both contain to_cart.
        /// </summary>
        public const string EventAddToCart = "add_to_cart";
        public const string EventBeginCheckout = "begin_checkout";
        public const string EventBiometricSetup = "biometric_setup";
        /// <summary>
        /// One of three reorder values, with reorder and select_reorder below, each a series of its
        /// own.
        /// </summary>
        public const string EventCancelReorder = "cancel_reorder";
        /// <summary>
        /// Pairs with sort below by name only; the values differ, so each is counted on its own.
        /// </summary>
        public const string EventCancelSort = "cancel_sort";
        public const string EventChangeLanguage = "change_language";
        public const string EventContinueShopping = "continue_shopping";
        public const string EventCopyList = "copy_list";
        public const string EventCreateList = "create_list";
        public const string EventDeleteList = "delete_list";
        /// <summary>
        /// Shares the _payment_info ending with add_payment_info and save_payment_info, so
        /// filtering on that ending groups all three.
        /// </summary>
        public const string EventDeletePaymentInfo = "delete_payment_info";
        public const string EventDeleteProduct = "delete_product";
        public const string EventEcommercePurchase = "ecommerce_purchase";
        public const string EventFilter = "filter";
        public const string EventLeaveList = "leave_list";
        public const string EventPrintPdf = "print_pdf";
        /// <summary>
        /// Listed with the event names despite its EventProperty prefix; its value has the view_
        /// form used by view_barcode and view_specification.
        /// </summary>
        public const string EventPropertyViewProductGallery = "view_product_gallery";
        public const string EventRemoveCartLine = "remove_cart_line";
        public const string EventRenameList = "rename_list";
        public const string EventReorder = "reorder";
        /// <summary>
        /// Separate from filter above; the shared word alone does not link them, so each is its own
        /// series.
        /// </summary>
        public const string EventResetFilter = "reset_filter";
        /// <summary>
        /// Same string as ScreenNameResetPassword; only whether it is sent as an event or as a
        /// screen name tells the two apart.
        /// </summary>
        public const string EventResetPassword = "reset_password";
        public const string EventSavePaymentInfo = "save_payment_info";
        public const string EventScanBarcode = "scan_barcode";
        public const string EventSearchAutocomplete = "search_autocomplete";
        public const string EventSearchList = "search_list";
        public const string EventSearchOrders = "search_orders";
        public const string EventSearchSuggestedKeywords = "search_suggested_keywords";
        /// <summary>
        /// Uses the words of ScreenNameDomainSelect in the opposite order: select_domain here,
        /// domain_select there.
        /// </summary>
        public const string EventSelectDomain = "select_domain";
        public const string EventSelectReorder = "select_reorder";
        public const string EventSelectSearchAutocompleteItem = "select_search_autocomplete_item";
        /// <summary>
        /// Same string as ScreenNameSignIn, as with reset_password.
        /// </summary>
        public const string EventSignIn = "sign_in";
        public const string EventSignOut = "sign_out";
        public const string EventSort = "sort";
        public const string EventStartQuote = "start_quote";
        public const string EventUpdateCartLine = "update_cart_line";
        public const string EventViewAttributes = "view_attributes";
        public const string EventViewBarcode = "view_barcode";
        /// <summary>
        /// Differs from biometric_setup only by the view_ prefix, so the two are separate series.
        /// </summary>
        public const string EventViewBiometricSetup = "view_biometric_setup";
        public const string EventViewCreateList = "view_create_list";
        public const string EventViewListInformation = "view_list_information";
        public const string EventViewOnWebsite = "view_on_website";
        public const string EventViewPrivacyPolicy = "view_privacy_policy";
        /// <summary>
        /// Reverses the constant's word order, giving screen_view rather than view_screen, so it
        /// does not share the view_ prefix of its neighbours.
        /// </summary>
        public const string EventViewScreen = "screen_view";
        public const string EventViewSearchResults = "view_search_results";
        public const string EventViewSpecification = "view_specification";
        public const string EventViewTermsOfUse = "view_terms_of_use";
        public const string EventViewWarehouseAvailability = "view_warehouse_availability";

        #endregion

        #region Event property names

        /// <summary>
        /// Each key is the constant name after the EventProperty prefix, in snake_case.
        /// </summary>
        public const string EventPropertyBarcode = "barcode";
        public const string EventPropertyBarcodeFormat = "barcode_format";
        public const string EventPropertyBiometricType = "biometric_type";
        public const string EventPropertyBrandId = "brand_id";
        public const string EventPropertyBrandName = "brand_name";
        /// <summary>
        /// One of three *_results_count keys, beside the category_ and product_ ones; results_count
        /// below has no prefix and is a separate key.
        /// </summary>
        public const string EventPropertyBrandResultsCount = "brand_results_count";
        public const string EventPropertyCartId = "cart_id";
        public const string EventPropertyCategoryResultsCount = "category_results_count";
        public const string EventPropertyCoupon = "coupon";
        public const string EventPropertyCurrency = "currency";
        public const string EventPropertyDomain = "domain";
        /// <summary>
        /// Four order keys exist: erp_order_number, order_id, order_number and web_order_number;
        /// each is its own key, so a value sent under one is not found under another.
        /// </summary>
        public const string EventPropertyErpOrderNumber = "erp_order_number";
        public const string EventPropertyFilterCount = "filter_count";
        public const string EventPropertyLanguageCode = "language_code";
        public const string EventPropertyLanguageId = "language_id";
        public const string EventPropertyListId = "list_id";
        public const string EventPropertyLoginType = "login_type";
        /// <summary>
        /// Paired by name with previous_query below; search_term is a different key again.
        /// </summary>
        public const string EventPropertyNewQuery = "new_query";
        public const string EventPropertyOrderId = "order_id";
        public const string EventPropertyOrderNumber = "order_number";
        public const string EventPropertyPreviousQuery = "previous_query";
        public const string EventPropertyProductNumber = "product_number";
        public const string EventPropertyProductResultsCount = "product_results_count";
        public const string EventPropertyQuoteNumber = "quote_number";
        /// <summary>
        /// First of three reference_ keys, with reference_name and reference_type.
        /// </summary>
        public const string EventPropertyReferenceId = "reference_id";
        public const string EventPropertyReferenceName = "reference_name";
        public const string EventPropertyReferenceType = "reference_type";
        /// <summary>
        /// result and successful are different keys, and result differs from results_count by one
        /// letter, so each must be used exactly.
        /// </summary>
        public const string EventPropertyResult = "result";
        public const string EventPropertyResultsCount = "results_count";
        public const string EventPropertySearchTerm = "search_term";
        public const string EventPropertyShipping = "shipping";
        public const string EventPropertySortOption = "sort_option";
        public const string EventPropertySpecificationId = "specification_id";
        public const string EventPropertySpecificationName = "specification_name";
        public const string EventPropertySuccessful = "successful";
        public const string EventPropertyTax = "tax";
        public const string EventPropertyTransactionId = "transaction_id";
        public const string EventPropertyUrl = "url";
        public const string EventPropertyValue = "value";
        public const string EventPropertyWebOrderNumber = "web_order_number";

        #endregion

        #region Screen names

        /// <summary>
        /// Each value is the snake_case form of the constant name after ScreenName; screen values
        /// share no string with the property keys.
        /// </summary>
        public const string ScreenNameAccount = "account";
        public const string ScreenNameAdminLogin = "admin_login";
        public const string ScreenNameBrandCategory = "brand_category";
        public const string ScreenNameBrandCategoryProductList = "brand_category_product_list";
        public const string ScreenNameBrandDetail = "brand_detail";
        public const string ScreenNameBrandProductLine = "brand_product_line";
        public const string ScreenNameBrandProductLineProductList = "brand_product_line_product_list";
        public const string ScreenNameBrandProductList = "brand_product_list";
        public const string ScreenNameBrands = "brands";
        public const string ScreenNameCart = "cart";
        public const string ScreenNameCategory = "category";
        public const string ScreenNameChangeCustomer = "change_customer";
        public const string ScreenNameCheckout = "checkout";
        public const string ScreenNameCountInventory = "count_inventory";
        public const string ScreenNameCreditCard = "credit_card";
        /// <summary>
        /// The reverse word order of the select_domain event name.
        /// </summary>
        public const string ScreenNameDomainSelect = "domain_select";
        public const string ScreenNameFilterSelection = "filter_selection";
        public const string ScreenNameInvoices = "invoices";
        public const string ScreenNameLanding = "landing";
        public const string ScreenNameLanguages = "languages";
        public const string ScreenNameListDetail = "list_detail";
        public const string ScreenNameLists = "lists";
        public const string ScreenNameOrderDetail = "order_detail";
        public const string ScreenNameOrders = "orders";
        public const string ScreenNameProductDetail = "product_detail";
        public const string ScreenNameProductList = "product_list";
        public const string ScreenNameQuickOrder = "quick_order";
        public const string ScreenNameQuoteDetails = "quote_details";
        /// <summary>
        /// Used under this constant name; the string sent is quote_messages.
        /// </summary>
        public const string ScreenNameQuoteMesages = "quote_messages";
        public const string ScreenNameQuoteRequest = "quote_request";
        public const string ScreenNameQuoteRequestConfirmation = "quote_request_confirmation";
        public const string ScreenNameQuotes = "quotes";
        /// <summary>
        /// Same string as EventResetPassword.
        /// </summary>
        public const string ScreenNameResetPassword = "reset_password";
        public const string ScreenNameSavedOrderDetail = "saved_order_detail";
        public const string ScreenNameSavedOrders = "saved_orders";
        public const string ScreenNameSavedPayments = "saved_payments";
        public const string ScreenNameSearch = "search";
        public const string ScreenNameSettings = "settings";
        public const string ScreenNameShop = "shop";
        /// <summary>
        /// Same string as EventSignIn.
        /// </summary>
        public const string ScreenNameSignIn = "sign_in";
        public const string ScreenNameSortSelection = "sort_selection";
        public const string ScreenNameTopCategories = "top_categories";
        /// <summary>
        /// Upper-case VMI in the name, lower case in the value, like vmi_create_order below; the
        /// constants are ordered ordinally, which puts this one first.
        /// </summary>
        public const string ScreenNameVMILocations = "vmi_locations";
        public const string ScreenNameVmiCreateOrder = "vmi_create_order";
        public const string ScreenNameWishListAddTo = "wish_list_add_to";

        #endregion
    }
}
