/*
 * Keeps the app's English interface texts as public static readonly strings on the nested Keyword
 * class, and offers two reflection helpers that work on any type's public static fields.
 * ToListQueryString reads each such field's value through GetValue and joins the values with
 * commas into batches that stay below a character limit where they can, returning each batch with
 * the number of values it holds. Count returns how many fields that same walk visits. Neither
 * helper keeps state between calls or is tied to Keyword, since the caller chooses the type to
 * read. ToListQueryString also needs a public parameterless constructor on that type, which
 * Keyword gets by default because it declares no constructor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Jalnotec.Commerce.Core.Services.Constants
{
    /// <summary>
    /// Entry point for the app's fixed interface texts; the nested Keyword class holds the English
    /// strings, and the static helpers read them by reflection.
    /// </summary>
    public class LocalizationConstants
    {
        /// <summary>
        /// Reads every public static field of the given type and joins the values into
        /// comma-separated batches under maxLength, pairing each batch with a running count. With
        /// maxLength 20 and values "Account", "Welcome", "Sign In", the first two make
        /// "Account,Welcome," (16 chars). Adding "Sign In" (7) would reach 23, so "Account,Welcome"
        /// is cut off as one batch and "Sign In" starts the next.
        /// </summary>
        public static List<Tuple<string, int>> ToListQueryString(int maxLength, Type type)
        {
            // FlattenHierarchy adds public static fields declared on base types. Fields of nested
            // classes are not members of this type, so passing the outer class does not reach
            // Keyword's strings. Reflection does not promise declaration order, so batch contents
            // follow whatever order GetFields returns.
            var fields = type.GetFields(BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Static);

            // GetConstructor returns null when the type has no public parameterless constructor,
            // and the Invoke call then throws. Static fields ignore the instance passed to
            // GetValue, so this object only needs to exist.
            var nestedClass = type.GetConstructor(Type.EmptyTypes).Invoke(null);
            // Stays empty, and is returned empty rather than null, when the type has no public
            // static fields. In that case the loop never runs and the final check sees a builder
            // of length zero.
            List<Tuple<string, int>> result = new List<Tuple<string, int>>();
            // One builder is reused for every batch. While any value is pending it holds the batch
            // with a comma after each value, so its Length is one more than the finished batch:
            // "Account,Welcome," is 16 against 15 for "Account,Welcome".
            StringBuilder queryString = new StringBuilder();
            // Counts the fields read since the last flush, including the one being examined. It
            // becomes the int half of each tuple, so it is the number of values joined into that
            // batch, not a position in the field list.
            int count = 0;
            // Each field is visited and read once. A text that appears under two field names, as
            // several do in Keyword, is therefore joined and counted twice.
            foreach (var field in fields)
            {
                // The count goes up before the length check, so it already includes the current
                // field when a batch is cut on that field.
                count++;
                // A static field holding null makes ToString throw here, which stops the whole
                // batching.
                string value = field.GetValue(nestedClass).ToString();
                // The check uses >=, so a batch stays strictly shorter than maxLength once the
                // pending value is added. The length compared includes the trailing comma already
                // in the builder, but not the comma that will follow this value.
                if (queryString.Length + value.Length >= maxLength)
                {
                    // Drops the trailing comma left by the previous append, so a batch never ends
                    // with a separator.
                    queryString.Length--;
                    // count - 1 leaves out the current field, which was counted at the top of the
                    // loop but is not in the builder yet. In the summary example count is 3 when
                    // "Sign In" triggers the flush, so "Account,Welcome" is recorded with 2.
                    Tuple<string, int> part = Tuple.Create(queryString.ToString(), count - 1);
                    // Batches are added in the order they close, so the list keeps the field order
                    // GetFields returned. Joining the batch strings with commas gives back the
                    // full sequence of values.
                    result.Add(part);
                    // Clear sets the length back to zero, so the next length check measures the
                    // new batch from its first value only. Without it every later batch would also
                    // carry all the earlier values.
                    queryString.Clear();
                    // The new batch starts with the current field already counted, because that
                    // field is appended just below, after the flush.
                    count = 1;
                }

                // The value is always appended after any flush. A single value at least maxLength
                // long therefore still forms a batch of its own that exceeds the limit.
                queryString.Append(value);
                // The separator follows every value, including the last one of a batch, which is
                // why both flush points remove one character. A value that itself contains a comma
                // is joined unchanged, so a batch can hold more commas than its values minus one,
                // and only the tuple's count tells how many values it holds.
                queryString.Append(",");
            }

            // The builder holds at least a value plus its comma here. The check skips the case
            // where nothing is pending, and also a lone empty value, which would leave only ",".
            if (queryString.Length > 1)
            {
                // Same trailing-comma trim as in the loop, so the last batch has the same shape as
                // the earlier ones.
                queryString.Length--;
                // Here count is used as it stands, because the last field read is already in the
                // builder. Continuing the summary example, "Sign In," is 8 characters, passes the
                // check, is trimmed to "Sign In" and is recorded with a count of 1.
                Tuple<string, int> part = Tuple.Create(queryString.ToString(), count);
                result.Add(part);
            }

            // For Keyword every flush carries the current field into the next batch, and the last
            // batch is recorded because each value is non-empty. A completed call therefore
            // returns counts that add up to Count(typeof(LocalizationConstants.Keyword)); in the
            // summary example that is 2 + 1 = 3.
            return result;
        }

        /// <summary>
        /// Number of public static fields the batching walks, including inherited ones through
        /// FlattenHierarchy. It matches the fields ToListQueryString visits for the same type.
        /// </summary>
        public static int Count(Type type)
        {
            // No instance is built here, so unlike ToListQueryString this also works for types
            // without a public parameterless constructor. Passing typeof(LocalizationConstants)
            // returns 0, since neither that class nor object declares a public static field.
            // Keyword's texts are counted only when its own type is passed.
            return type.GetFields(BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Static).Length;
        }

        /// <summary>
        /// Each public static readonly string here is one interface text. Adding a field adds it to
        /// Count and to the batches from ToListQueryString with no other registration. The public
        /// parameterless constructor is needed by ToListQueryString.
        /// </summary>
        public class Keyword
        {
            /// <summary>
            /// Every member of Keyword is public static readonly, which is what the BindingFlags in
            /// both helpers select. A private or instance field would be left out of Count and of
            /// the batches. A public const string would be included, because GetFields also returns
            /// literal fields and GetValue reads them. readonly stops ordinary code from assigning
            /// these fields after the type initializer has run.
            /// </summary>
            public static readonly string FirstTimeWelcome = "Welcome to Dalnonix B2B Mobile App";
            public static readonly string VisitWebsite = "Visit Dalnonix.com";
            public static readonly string SignInPrompt = "Sign in to your B2B Store";
            public static readonly string ExistingCustomers = "Connect Store";
            public static readonly string EnterDomainHint = "Example: store.dalnonix.com";
            public static readonly string UseECommerceWebsite = "Continue";
            public static readonly string InvalidDomain = "Invalid Domain";
            /// <summary>
            /// This text is 56 characters. To join it to a batch that already holds only "*," (2
            /// characters), maxLength must be at least 59, because 2 + 56 = 58 has to stay below
            /// the limit.
            /// </summary>
            public static readonly string DomainWebsiteNotResponding = "The website at the domain you entered is not responding.";
            public static readonly string MobileAppDisabled = "Mobile App Disabled";
            public static readonly string MobileAppDisabledDescription = "This website is not enabled for mobile app access.";

            /// <summary>
            /// Most texts from here on are short labels. In a batch each one costs its length plus
            /// one comma toward maxLength, so the eight-character "Settings" adds 9 to the builder.
            /// </summary>
            public static readonly string Account = "Account";
            public static readonly string Welcome = "Welcome";
            public static readonly string SignIn = "Sign In";
            public static readonly string SignOut = "Sign Out";
            public static readonly string TermsOfUse = "Terms of Use";
            public static readonly string PrivacyPolicy = "Privacy Policy";
            public static readonly string ViewAccountOnWebsite = "View Account on Website";
            public static readonly string Settings = "Settings";
            #region Orders
            /// <summary>
            /// The Orders region markers only group fields in the source. Reflection ignores them,
            /// so fields inside and outside a region are counted and batched in the same way.
            /// </summary>
            public static readonly string Orders = "Orders";
            public static readonly string Lists = "Lists";
            public static readonly string ChangeCustomer = "Change Customer";
            public static readonly string ChangeCustomerWillCall = "Change Customer/Delivery Method";
            public static readonly string Version = "Version";
            public static readonly string SavedOrders = "Saved Orders";
            public static readonly string SaveOrder = "Save Order";
            public static readonly string OrderSaved = "Order Saved";
            public static readonly string ErrorLoadingAccount = "Error Loading Account";
            public static readonly string MySavedPayments = "My Saved Payments";
            public static readonly string Edit = "Edit";
            public static readonly string SelectCard = "Select Card";
            public static readonly string SelectCountry = "Select Country";
            public static readonly string SelectState = "Select State";
            public static readonly string DeleteCard = "Delete Card";
            public static readonly string EditCreditCard = "Edit Credit Card";
            public static readonly string DeleteCreditCard = "Delete Credit Card";
            public static readonly string Month = "Month";
            public static readonly string Year = "Year";
            public static readonly string Address = "Address";
            public static readonly string CardExpirationDate = "Card Expiration Date";
            public static readonly string PostalCode = "Postal Code";

            public static readonly string Username = "Username";
            public static readonly string Email = "Email";
            public static readonly string Password = "Password";
            public static readonly string Submit = "Submit";
            public static readonly string EnterEmail = "Enter Email";
            public static readonly string EnterUsername = "Enter Username";
            public static readonly string ForgotPassword = "Forgot Password";

            /// <summary>
            /// "{0}" is a format placeholder, filled with the name of the biometric method, such as
            /// TouchID, FaceID or Fingerprint below. A translated text has to keep the placeholder.
            /// </summary>
            public static readonly string UseBiometricLogin = "Use {0}";
            public static readonly string TouchID = "Touch ID";
            public static readonly string FaceID = "Face ID";
            public static readonly string Fingerprint = "Fingerprint";
            public static readonly string Dismiss = "Dismiss";

            public static readonly string IncorrectUsernameOrPassword = "Incorrect username or password.";
            public static readonly string ErrorCommunicatingWithTheServer = "There was an error communicating with the server.";
            public static readonly string IncorrectLoginOrPassword = "Incorrect Login or Password.";
            public static readonly string UnableToGetCurrentSession = "Unable to get current session.";
            public static readonly string AuthenticationFailed = "Authentication failed.";
            public static readonly string InvalidUsernameAndPasswordCombination = "Invalid Username/Password combination";
            /// <summary>
            /// This value holds no "{n}" placeholder and is a complete sentence as stored, so it
            /// needs no argument when shown.
            /// </summary>
            public static readonly string InstructionsEmailStringTemplate
                = "Enter your email and we'll send you an email that will allow you to reset your password.";
            public static readonly string InstructionsUsernameStringTemplate
                = "Enter your username and we'll send you an email that will allow you to reset your password.";
            /// <summary>
            /// With maxLength at or below this text's length, and the field not the first one read,
            /// the text lands in a batch of its own that is at least maxLength long. The length
            /// check is true for it whatever the builder holds, and the next value's check is true
            /// as well.
            /// </summary>
            public static readonly string ForgotPasswordSuccessfulMessage
                = "If an account matches the username entered, an email will be sent to the associated email address to reset your password. If you do not receive one, please contact customer service.";

            public static readonly string SelectBillingAddress = "Select Billing Address";
            public static readonly string SelectShippingAddress = "Select Shipping Address";
            public static readonly string SelectPickUpLocation = "Select Pick Up Location";
            public static readonly string BillingAddress = "Billing Address";
            public static readonly string ShippingMethod = "Shipping Method";
            public static readonly string PickUpLocation = "Pick Up Location";
            public static readonly string ShippingAddress = "Shipping Address";
            /// <summary>
            /// Stored in capitals. The batching keeps case as it is, as it does for the other
            /// upper-case labels such as SHIPMENTS and ORDER SUMMARY.
            /// </summary>
            public static readonly string RecipientAddress = "RECIPIENT ADDRESS";
            public static readonly string SetAsDefault = "Set as default and skip this step next time you log in";
            public static readonly string CancelSignIn = "Cancel Sign In";
            public static readonly string YourChangesWillBeLost = "Your changes will be lost.";
            public static readonly string Ship = "Ship";
            public static readonly string PickUp = "Pick Up";
            public static readonly string Hours = "Hours";
            public static readonly string Directions = "Directions";
            public static readonly string Distance = "Distance";
            public static readonly string DistanceUnit = "Mi";
            public static readonly string SearchPickUpLocation = "Search Pick Up Location";
            public static readonly string OneTimeShippingAddress = "One-Time Shipping Address";
            public static readonly string TurnOnYourLocationSettingsFor = "Turn on your location settings for";
            public static readonly string GoToSettings = "Go to Settings";

            /// <summary>
            /// Shares the same "{0}" placeholder convention as UseBiometricLogin.
            /// </summary>
            public static readonly string EnableBiometricLogin = "Enable {0}";
            public static readonly string ClearCache = "Clear Cache";
            public static readonly string ChangeDomain = "Change Domain";
            public static readonly string ChangeEnvironment = "Change Environment";
            public static readonly string Languages = "Languages";
            public static readonly string CacheCleared = "The cache has been cleared.";
            public static readonly string CacheNotCleared = "The cache has not been cleared.";
            public static readonly string EnterPassword = "Enter Password";
            public static readonly string ChangingDomainInfo = "Changing domains will log you out of your current session. Are you sure?";
            public static readonly string ChangingEnvironmentInfo = "Changing environment will log you out of your current session. Are you sure?";
            /// <summary>
            /// The "{0}" placeholder takes the biometric method name.
            /// </summary>
            public static readonly string EnterPasswordToSetupBiometricLogin = "Enter your password to setup {0}.";
            /// <summary>
            /// Like EnterPasswordToSetupBiometricLogin, this has one "{0}" slot. The batching reads
            /// it with the braces in place, so the batches carry the unformatted pattern, not a
            /// finished sentence.
            /// </summary>
            public static readonly string DisableBiometricLoginFailed = "Disable {0} failed.";
            public static readonly string AdminLogout = "Logout Admin";
            public static readonly string CurrentDomain = "Current Domain";

            public static readonly string NoListsAvailable = "No Lists Available";
            public static readonly string ListCreated = "List Created";
            public static readonly string CreateNewList = "Create New List";
            public static readonly string ListDeleted = "List Deleted";
            public static readonly string DeleteList = "Delete List";
            /// <summary>
            /// Format string; "{0}" is filled by the caller.
            /// </summary>
            public static readonly string DeleteSpecificList = "Delete {0}?";
            public static readonly string LeaveList = "Leave List";
            /// <summary>
            /// LeaveSpecificList and DeleteSpecificList add a "{0}?" question form to the plain
            /// labels LeaveList and DeleteList. Both forms are separate fields and both are read
            /// into the batches.
            /// </summary>
            public static readonly string LeaveSpecificList = "Leave {0}?";
            public static readonly string ProductsOutOfStock = "Product(s) Out of Stock";
            public static readonly string ProductsOutOfStockMessage = "There are product(s) out of stock. Add available products to cart?";
            public static readonly string AddListToCart = "Add List to Cart";
            public static readonly string ListTotal = "List Total";
            /// <summary>
            /// This is a separate field from ListTotal. The "({0} products)" form needs an argument
            /// and the plain form does not, so one cannot stand in for the other.
            /// </summary>
            public static readonly string ListTotalProducts = "List Total ({0} products)";
            public static readonly string ProductDeleted = "Product Deleted";
            public static readonly string ErrorDeletingProduct = "Error Deleting Product";
            public static readonly string ListInformation = "List Information";
            public static readonly string RenameList = "Rename List";
            public static readonly string EnterListName = "Enter a name for your list";
            public static readonly string ListSaved = "List Saved";
            public static readonly string CopyList = "Copy List";
            public static readonly string ListCopied = "List Copied";
            /// <summary>
            /// Here "{0}" comes first, so a filled-in value starts with whatever is passed in.
            /// </summary>
            public static readonly string MaxCharacters = "{0} Characters Max";
            public static readonly string ListName = "List Name";
            public static readonly string ListUpdated = "List Updated";
            public static readonly string Products = "Products";
            public static readonly string Private = "Private";
            public static readonly string ListDetails = "List Details";
            public static readonly string UsersShared = "Users Shared";
            public static readonly string DescriptionOptional = "Description (Optional)";
            public static readonly string DiscardChanges = "Discard changes?";
            public static readonly string SomethingWentWrong = "Something went wrong.";
            public static readonly string UpdateFailed = "Update Failed";
            public static readonly string CopyFailed = "Copy Failed";
            public static readonly string RenameFailed = "Rename Failed";
            public static readonly string SharedWith = "Shared with {0} others";
            public static readonly string SharedBy = "Shared by {0}";
            /// <summary>
            /// Format string; "{0}" is filled by the caller.
            /// </summary>
            public static readonly string Items = "{0} Items";
            public static readonly string RemoveItem = "Remove Item";
            /// <summary>
            /// The two literals are concatenated into one value, and that single value is what
            /// reflection reads.
            /// </summary>
            public static readonly string RemoveItemInfoMessage = "Changing quantity to zero will remove this item " +
                                                                 "from your list. Are you sure?";
            public static readonly string FailedToAddToList = "Failed to add to List";
            public static readonly string SelectList = "Select List";
            public static readonly string CreateNewListInfoMessage = "Creates a new list and adds the product to it.";
            /// <summary>
            /// Two placeholders; the argument order decides which value lands in {0} and which in
            /// {1}.
            /// </summary>
            public static readonly string UpdateOnBy = "{0} by {1}";
            /// <summary>
            /// This has the same "{0} by {1}" core as UpdateOnBy, with "Updated " in front. The two
            /// placeholders keep the same order.
            /// </summary>
            public static readonly string UpdateBy = "Updated {0} by {1}";
            public static readonly string DeleteIsDiscontinued = "The product '{0}' have been discontinued. Would you like to remove this item from the list?";
            public static readonly string DeleteItemsIsDiscontinued = "There are {0} item(s) on this list have been discontinued. Would you like to remove the items from the list?";

            public static readonly string NoOrdersFound = "No Orders Found";
            public static readonly string AddOrderContentToCart = "Add this order's contents to your cart?";
            public static readonly string Filter = "Filter";
            public static readonly string Status = "Status";
            public static readonly string Print = "Print";
            public static readonly string Reorder = "Reorder";
            /// <summary>
            /// PromoName further down holds the same text. Both fields are read, so "Promo {0}"
            /// appears twice in the batches and adds 2 to the counts.
            /// </summary>
            public static readonly string Promo = "Promo {0}";
            public static readonly string Shipments = "SHIPMENTS";
            public static readonly string OrderSummary = "ORDER SUMMARY";
            public static readonly string ProductItems = "PRODUCTS ({0} ITEMS)";

            public static readonly string TrackShipment = "Track Shipment";
            public static readonly string RequestPickUpDate = "Requested Pick Up Date";
            public static readonly string RequestDeliveryDate = "Requested Delivery Date";
            public static readonly string OrderDate = "Order Date";
            public static readonly string OrderStatus = "Order Status";

            public static readonly string Terms = "Terms";
            /// <summary>
            /// OrderSign near the end of the class holds the same text. Each is its own field, so
            /// changing one leaves the other as it is.
            /// </summary>
            public static readonly string OrderNumberSign = "Order #";
            public static readonly string WebOrderNumberSign = "Web Order #";
            public static readonly string PONumberSign = "PO #";
            public static readonly string Subtotal = "Subtotal";
            public static readonly string Total = "Total";
            public static readonly string Shipping = "Shipping";
            public static readonly string Handling = "Handling";
            public static readonly string MiscCharge = "Misc. Charge";
            public static readonly string Tax = "Tax";
            public static readonly string Track = "Track";
            public static readonly string OrderDetails = "Order Details";
            public static readonly string OrderNotes = "Order Notes";
            public static readonly string ShipDate = "Ship Date";
            public static readonly string OtherCharges = "Other Charges";
            public static readonly string OrderDeleted = "Order Deleted";
            #endregion

            public static readonly string AddToList = "Add to List";

            public static readonly string RemoveAllProducts = "Remove All Products";
            public static readonly string QuickOrderBasketEmpty = "Quick order basket is empty";
            public static readonly string RemoveAllQuickOrderProductsQuestion = "Remove all products from your quick order cart?";
            /// <summary>
            /// SignInBeforeCheckout in the cart group holds the same sentence. The batches carry it
            /// twice, once for each field.
            /// </summary>
            public static readonly string PleaseSignInCheckout = "Please sign in before proceeding to checkout.";
            public static readonly string QuickOrderContents = "Quick Order Contents";
            public static readonly string NotFoundForSearch = "Not found for {0}";
            public static readonly string TooManyResultsForSearch = "There is more than one product that matches {0}";

            public static readonly string AddToCartAndCheckout = "Add to Cart & Checkout";
            public static readonly string QuickOrder = "Quick Order";
            public static readonly string AddToQuickOrder = "Add to Quick Order";
            public static readonly string UnitOfMeasure = "U/M";
            public static readonly string PartNumberSign = "Part #";
            public static readonly string MyPartNumberSign = "My Part #";
            public static readonly string MFGNumberSign = "MFG #";
            public static readonly string PackDescription = "Pack";
            public static readonly string SelectSomething = "Select {0}";
            public static readonly string Documents = "Documents";
            public static readonly string RecommendedProducts = "Recommended Products";
            public static readonly string UnableToRetrieveInventory = "Unable to retrieve inventory";
            public static readonly string AddToCart = "Add to cart";
            public static readonly string PleaseSignInBeforeAddingToList = "Please sign in before adding to list.";
            
            public static readonly string NoFiltersAvailable = "No Filters Available";
            public static readonly string Brand = "Brand";
            public static readonly string ProductLine = "Product Line";
            /// <summary>
            /// AutocompleteSearchCategoryGroupTitle holds the same text. The two fields stay
            /// separate entries in Count and in the batches.
            /// </summary>
            public static readonly string Categories = "Categories";
            public static readonly string WarehouseInventory = "Warehouse Inventory";
            public static readonly string SignInForPricing = "Sign in for Pricing";
            public static readonly string SignInForAddToCart = "Sign in for Add To Cart";

            public static readonly string ShopTitle = "Shop";
            public static readonly string ErrorLoadingShop = "Error Loading Shop";
            public static readonly string FeaturedProducts = "Featured Products";
            public static readonly string ShopBrands = "Shop Brands";
            public static readonly string ShopCategories = "Shop Categories";
            public static readonly string Parts = "Parts";
            public static readonly string ImpactDrivers = "Impact Drivers";
            public static readonly string LiveMode = "Live Mode";
            public static readonly string PreviewMode = "Preview Mode";
            public static readonly string SwitchMode = "Switch Mode";
            public static readonly string Refresh = "Refresh";

            /// <summary>
            /// Search, among the common labels near the end, holds the same text. Each field is
            /// read on its own.
            /// </summary>
            public static readonly string SearchLandingTitle = "Search";
            public static readonly string ErrorLoadingSearchLanding = "Error Loading Search";
            public static readonly string SearchHistory = "Search History";
            public static readonly string SearchNoHistoryAvailable = "No Search History Available";
            public static readonly string ClearHistory = "Clear History";
            public static readonly string SearchNoResults = "Your search returned no results.";
            public static readonly string SearchPrompt = "Search for products.";
            public static readonly string Sort = "Sort";
            /// <summary>
            /// Two placeholders; "{0}" comes before "{1}" in the sentence, and the argument order
            /// must match.
            /// </summary>
            public static readonly string ResultsFor = "{0} result(s) for {1}";
            public static readonly string SearchInsteadFor = "Search instead for {0}";
            public static readonly string DidYouMean = "Did you mean {0}";
            /// <summary>
            /// Two placeholders joined by "in"; the argument order decides which value comes first.
            /// </summary>
            public static readonly string AutocompleteCategoryOrBrandCombinedTitle = "{0} in {1}";
            public static readonly string AutocompleteSearchCategoryGroupTitle = "Categories";
            /// <summary>
            /// Brands, at the head of the brand group, holds the same text. Both are read and both
            /// are counted.
            /// </summary>
            public static readonly string AutocompleteSearchBrandGroupTitle = "Brands";

            public static readonly string Cart = "Cart";
            public static readonly string Checkout = "Checkout";
            public static readonly string ErrorLoadingCart = "Error Loading Cart";
            public static readonly string ClearAllItemsInCart = "Clear all items in cart?";
            public static readonly string SignInBeforeCheckout = "Please sign in before proceeding to checkout.";
            public static readonly string NotSignedIn = "Not Signed In";
            public static readonly string ClearCart = "Clear Cart";
            public static readonly string AddAllToList = "Add All to List";
            public static readonly string CartContents = "Cart Contents";
            public static readonly string CartContentsItems = "Cart Contents ({0} Items)";
            public static readonly string SubtotalItems = "Subtotal ({0} Items)";
            public static readonly string ContinueShopping = "Continue Shopping";
            public static readonly string NoSavedOrders = "There are no saved orders.";
            public static readonly string DeleteSavedOrder = "Delete Saved Order";
            public static readonly string PlaceSavedOrder = "Place Saved Order";
            public static readonly string SavedOrdersDetail = "Saved Orders Detail";
            /// <summary>
            /// OrderSaved, in the Orders region, holds the same text. Both values are joined into
            /// the batches.
            /// </summary>
            public static readonly string OrderSavedMessage = "Order Saved";
            public static readonly string ErrorSavingOrder = "Error Saving Order";
            /// <summary>
            /// QTY, in the location group, holds the same text. Each field is read on its own.
            /// </summary>
            public static readonly string QTYTitle = "QTY";
            public static readonly string LineNotes = "Line Notes";
            public static readonly string Inventory = "Inventory";
            public static readonly string ViewAvailabilityWarehouse = "View Availability by Warehouse";
            public static readonly string CartDeleted = "Cart Deleted";
            public static readonly string SavedOrderDetails = "Saved Order Details";
            public static readonly string ProductsAddToCartSuccess = "Products added to Cart";
            public static readonly string CartInvalid = "Cart is null or invalid";
            public static readonly string ProductCanNotBePurchased = "Product cannot be purchased";
            public static readonly string ShippingHandling = "Shipping & Handling";
            public static readonly string YouSaved = "You saved";
            public static readonly string Promotion = "Promotion";
            /// <summary>
            /// The "{0}" placeholder takes a quantity. The rest of the sentence is fixed text.
            /// </summary>
            public static readonly string NotEnoughInventoryInLocalWarehouse = "Quantity of {0} available, the remaining qty will be available in 3-5 days.";

            public static readonly string Brands = "Brands";
            public static readonly string AllBrandCategories = "All Brand Categories";
            public static readonly string ViewBrandWebsite = "View Brand Website";
            public static readonly string ShopAllBrandProducts = "Shop All Brand Products";
            public static readonly string ShopAllBrandCategories = "Shop All Brand Categories";
            public static readonly string ShopByCategory = "Shop by Category";
            public static readonly string ShopProductLines = "Shop Product Lines";
            public static readonly string ShopAllBrandProductLines = "Shop All Brand Product Lines";
            public static readonly string TopSellers = "Top Sellers";
            public static readonly string AllBrandProductLines = "All Brand Product Lines";

            #region Checkout
            public static readonly string BillingShipping = "Billing & Shipping";
            public static readonly string PaymentDetails = "Payment Details";
            public static readonly string ReviewOrder = "Review Order";
            public static readonly string CancelCheckout = "Cancel Checkout?";
            public static readonly string OrderConfirmation = "Order Confirmation";
            public static readonly string OrderFailed = "Order Failed";
            public static readonly string PlaceYourOrder = "Place Your Order";
            /// <summary>
            /// This has one placeholder, while PromoCodesMore right after it has two. Each needs
            /// the matching number of arguments when filled in.
            /// </summary>
            public static readonly string PromoCodes = "Promo ({0})";
            /// <summary>
            /// Two placeholders; the argument order decides which value lands in {0} and which in
            /// {1}.
            /// </summary>
            public static readonly string PromoCodesMore = "Promo ({0} & {1} More)";
            public static readonly string YourOrderNumber = "Your Order Number";
            public static readonly string Date = "Date";
            public static readonly string SelectDate = "Select Date";
            public static readonly string Carrier = "Carrier";
            public static readonly string Service = "Service";
            public static readonly string RequestDeliveryDateOptional = "Request Delivery Date (optional)";
            public static readonly string RequestPickUpDateOptional = "Request Pick Up Date (optional)";
            public static readonly string RequestPickUpDateRequired = "Request Pick Up Date (required)";
            public static readonly string PaymentMethod = "Payment Method";
            public static readonly string PONumberOptional = "PO Number (Optional)";
            public static readonly string PONumberRequired = "PO Number (Required)";
            public static readonly string PromotionalCode = "Promotional Code";
            public static readonly string JobAccountOptional = "Job Account(Optional)";
            public static readonly string ShipWhenOrderIsComplete = "Ship When Order Is Complete";
            public static readonly string OrderNotesOptional = "Order Notes (Optional)";
            /// <summary>
            /// CardEndingIn and CardExpires carry a placeholder. EndingIn and Expires further down
            /// are the same words without one.
            /// </summary>
            public static readonly string CardEndingIn = "Card Ending in {0}";
            public static readonly string CardExpires = "Expires {0}";
            public static readonly string InvalidPromotionCode = "Invalid Promotion Code";
            public static readonly string PromotionApplied = "Promotion Applied";
            public static readonly string PromotionNotAppliedContinue = "Promotion code not applied. Do you wish to continue?";
            public static readonly string SelectPaymentMethod = "Select Payment Method";
            public static readonly string ChangesWillBeLost = "Changes will be lost. Are you sure?";
            public static readonly string Name = "Name";
            public static readonly string ExpDate = "Exp. Date";
            public static readonly string UseDifferentBillingAddress = "Use Different Billing Address";
            public static readonly string UseBillingAddress = "Use billing address";
            public static readonly string ErrorLoadingPage = "Error Loading Page";
            #endregion

            public static readonly string CreditCard = "Credit Card";
            public static readonly string OneTimeAddress = "One-Time Address";
            public static readonly string Country = "Country";
            public static readonly string Zip = "Zip";
            public static readonly string State = "State";
            public static readonly string AddressOne = "Address One";
            public static readonly string AddressTwo = "Address Two";
            public static readonly string City = "City";
            public static readonly string PhoneNumber = "Phone Number";
            public static readonly string EmailAddress = "Email Address";
            public static readonly string PromoName = "Promo {0}";
            public static readonly string CreditCardAddress = "Credit Card Address";
            public static readonly string OrderSummaryItems = "Order Summary ({0} Items)";
            public static readonly string CardNumber = "Card Number";
            public static readonly string UPS = "UPS";
            public static readonly string NextDayAir = "Next Day Air";
            public static readonly string Mastercard = "Mastercard";
            public static readonly string LocationFinder = "Location Finder";
            public static readonly string SearchThisArea = "Search This Area";
            public static readonly string ResultsUpdated = "Results Updated";
            public static readonly string NoLocationsFound = "No Locations Found";
            /// <summary>
            /// This text contains a comma inside the value. In a batch that comma cannot be told
            /// apart from the separators, so splitting the batch on commas would yield more pieces
            /// than the tuple's count.
            /// </summary>
            public static readonly string NoResultFoundMessage = "No results found, please search again.";
            /// <summary>
            /// This text also contains an inner comma, like NoResultFoundMessage just above, and it
            /// ends in a colon. Both are kept as they are inside a batch.
            /// </summary>
            public static readonly string DefaultHintTextOnSearchField = "Zip/Postal Code or City, State/Province or Country:";
            public static readonly string LocationNotFoundMessage = "Unable to find location. Check your search location and try again.";

            #region Invoices
            public static readonly string Invoices = "Invoices";
            public static readonly string Invoice = "Invoice";
            public static readonly string InvoiceHistory = "Invoice History";
            public static readonly string Balance = "Balance";
            public static readonly string Due = "Due";
            public static readonly string FilterInvoices = "Filter Invoices";
            public static readonly string OpenInvoicesOnly = "Open Invoices Only";
            public static readonly string InvoiceNumber = "Invoice Number";
            public static readonly string InvoiceDate = "Invoice Date";
            public static readonly string InvoiceDueDate = "Invoice Due Date";
            public static readonly string PONumber = "PO Number";
            public static readonly string OrderNumber = "Order Number";
            public static readonly string ShipToAddress = "SHIP TO ADDRESS";
            public static readonly string SelectShipToAddress = "Select Ship To Address";
            public static readonly string DateRange = "DATE RANGE";
            public static readonly string SelectFromDate = "Select From Date";
            public static readonly string SelectToDate = "Select To Date";
            public static readonly string FromDateShouldBeLessThanOrEqualToDate = "From Date should be less than or equal To Date";
            public static readonly string DueDate = "Due Date";
            #endregion

            public static readonly string ShipToPickUp = "Ship To / Pick Up";
            public static readonly string Save = "Save";
            public static readonly string OK = "OK";
            public static readonly string Cancel = "Cancel";
            public static readonly string Error = "Error";
            public static readonly string Retry = "Retry";
            public static readonly string Search = "Search";
            public static readonly string Success = "Success";
            public static readonly string Failed = "Failed";
            public static readonly string Enable = "Enable";
            public static readonly string SortBy = "Sort By...";
            public static readonly string Rename = "Rename";
            public static readonly string Leave = "Leave";
            public static readonly string Delete = "Delete";
            public static readonly string Copy = "Copy";
            public static readonly string Create = "Create";
            public static readonly string Discard = "Discard";
            public static readonly string Reset = "Reset";
            public static readonly string Done = "Done";
            public static readonly string Remove = "Remove";
            /// <summary>
            /// UseECommerceWebsite, near the top, holds the same text. Both fields are read.
            /// </summary>
            public static readonly string Continue = "Continue";
            public static readonly string Clear = "Clear";
            public static readonly string Apply = "Apply";
            public static readonly string From = "From";
            public static readonly string To = "To";
            public static readonly string Close = "Close";
            public static readonly string ViewStorefront = "View Storefront";
            public static readonly string AdminLogin = "Admin Login";
            public static readonly string ListView = "List View";
            public static readonly string GridView = "Grid View";
            public static readonly string ViewOnWebsite = "View on Website";
            public static readonly string Discounts = "Discounts";
            public static readonly string RegularPrice = "Regular Price";
            public static readonly string YouSave = "you save";
            public static readonly string ItemNote = "Item note";
            public static readonly string EmailInvoice = "Email Invoice";
            public static readonly string EmailTo = "Email To";
            public static readonly string Subject = "Subject";
            public static readonly string Message = "Message";
            public static readonly string Attachment = "Attachment";
            public static readonly string TypeYourMessageHere = "Type your message here";
            public static readonly string EmailFrom = "Email From";
            public static readonly string Send = "Send";
            public static readonly string EmailSentSuccessfully = "An email was successfully sent.";
            public static readonly string EmailSentFailed = "Sent email fail";
            /// <summary>
            /// A one-character value still costs two characters in the builder: its own character
            /// plus the trailing comma.
            /// </summary>
            public static readonly string Asterisk = "*";
            public static readonly string OrderSubtotal = "Order SubTotal";
            public static readonly string DeleteSavedOrderConfirmMessage = "Delete Saved Order?";
            public static readonly string Expires = "Expires";
            public static readonly string EndingIn = "Ending in";
            public static readonly string DefaultCard = "Default Card";
            public static readonly string AddCreditCard = "Add a Credit Card";
            public static readonly string CardType = "Card Type";
            public static readonly string SelectMonth = "Select Month";
            public static readonly string SelectYear = "Select Year";
            public static readonly string UseAsDefaultCard = "Use as default card";
            public static readonly string SaveCardInformation = "Save card information";
            public static readonly string OneTimeCreditCard = "One time Credit Card";
            public static readonly string InvalidCreditCardNumber = "Invalid Credit Card Number";
            public static readonly string InvalidCvv = "Invalid CVV";

            #region Quote
            public static readonly string MyQuotes = "My Quotes";
            public static readonly string MyQuoteDetails = "MyQuote Details";
            public static readonly string Quote = "Quote";
            public static readonly string Quotes = "Quotes";
            public static readonly string RequiresQuote = "Requires Quote";
            public static readonly string MyJobQuotes = "My Job Quotes";
            public static readonly string JobQuote = "Job Quote";
            public static readonly string JobQuotes = "Job Quotes";
            public static readonly string Requested = "Requested";
            public static readonly string Pending = "Pending";
            public static readonly string ActiveJobs = "Active Jobs";
            public static readonly string User = "User";
            public static readonly string DateSubmitted = "Date Submitted";
            public static readonly string Customer = "Customer";
            public static readonly string Buyer = "Buyer";
            public static readonly string QuoteInformation = "Quote Information";
            /// <summary>
            /// The word quoteType in these four texts is plain text, not a "{n}" placeholder. A
            /// string format call leaves it unchanged, and the batching treats it like any other
            /// word.
            /// </summary>
            public static readonly string SubmitQuoteType = "Submit quoteType";
            public static readonly string DeleteQuoteType = "Delete quoteType";
            public static readonly string DeclineQuoteType = "Decline quoteType";
            public static readonly string AcceptQuoteType = "Accept quoteType";
            public static readonly string ErrorLoadingQuote = "Error Loading Quote";
            public static readonly string Messages = "Messages";

            public static readonly string CreateAQuote = "Create a Quote";
            public static readonly string CreateQuote = "Create Quote";
            public static readonly string SubmitForQuote = "Submit for Quote";
            public static readonly string SubmitQuote = "Submit Quote";

            public static readonly string RequestQuote = "Request a Quote";
            public static readonly string QuoteType = "Quote Type";
            public static readonly string SalesQuote = "Sales Quote";
            public static readonly string JobName = "Job Name";
            
            public static readonly string QuoteConfirmation = "Quote Confirmation";
            public static readonly string ViewMyQuotes = "View My Quotes";
            /// <summary>
            /// JobQuoteRequested and SalesQuoteRequested each have one "{0}" slot between fixed
            /// words, and the batches carry them with the braces still in place.
            /// </summary>
            public static readonly string JobQuoteRequested = "Job Quote {0} Requested";
            public static readonly string SalesQuoteRequested = "Sales Quote {0} Requested";
            
            public static readonly string RequestedDateRange = "Requested Date Range";
            public static readonly string RequestedFrom = "Requested From";
            public static readonly string RequestedTo = "Requested To";
            public static readonly string ExpiresDateRange = "Expires Date Range";
            public static readonly string ExpireFrom = "Expires From";
            public static readonly string ExpireTo = "Expires To";
            public static readonly string QuoteSign = "Quote #";
            public static readonly string SalesRep = "Sales Rep";
            
            public static readonly string SelectCustomer = "Select Customer";
            public static readonly string SelectSalesRep = "Select Sales Rep";
            public static readonly string SelectUser = "Select User";
            public static readonly string SelectStatus = "Select Status";
            public static readonly string SelectQuoteType = "Select Quote Type";
            public static readonly string Proposed = "Proposed";
            public static readonly string Created = "Created";
            public static readonly string Rejected = "Rejected";
            public static readonly string SalesQuotes = "Sales Quotes";

            public static readonly string ErrorLoadingQuoteMessage = "Error Loading Quote Message";
            public static readonly string Communication = "Communication";
            public static readonly string Notes = "Notes";
            public static readonly string QuoteAll = "Quote All";
            public static readonly string DeleteSalesQuote = "Delete Sales Quote";
            public static readonly string SubmitSalesQuote = "Submit Sales Quote";
            public static readonly string QuotedPricing = "Quoted Pricing";
            public static readonly string DeleteQuote = "Delete Quote";
            public static readonly string AcceptSalesQuote = "Accept Sales Quote";
            public static readonly string QuoteExpiration = "Quote Expiration";
            public static readonly string JobExpiration = "Job Expiration";
            public static readonly string DeclineSalesQuote = "Decline Sales Quote";
            public static readonly string ViewQuotedPricing = "View Quoted Pricing";
            /// <summary>
            /// Concatenated from two literals into a single value, like the other multi-line texts.
            /// </summary>
            public static readonly string AcceptQuoteMessage = "Items in your cart will not be added to your quote order. You will "
                                                                + "be able to continue shopping and purchase these items after accepting your quote.";          
            
            public static readonly string ShowLineNotes = "Show Line Notes";
            public static readonly string OrderQty = "Order QTY";
            public static readonly string JobQty = "Job Qty";
            public static readonly string PurchasedQty = "Purchased Qty";
            public static readonly string QtyRemaining = "Qty Remaining";
            public static readonly string GenerateOrder = "Generate Order";
            public static readonly string OrderQuantityExceed = "Order quantity exceeds quantity remaining";
            public static readonly string ExpirationDate = "Expiration Date";

            public static readonly string CreatingQuoteFor = "Creating Quote For";
            public static readonly string SelectAUser = "Select a User";
            public static readonly string DiscountBy = "Discount By";
            /// <summary>
            /// This is another value with an inner comma. The tuple count, not the comma count,
            /// gives the number of values in the batch that holds it.
            /// </summary>
            public static readonly string DiscountMessage = "Price(s) on one or more items do not meet the minimum, please reduce the discount.";
            public static readonly string EnterLineNotes = "Enter Line Notes";
            public static readonly string LineNotesUpdated = "Line Notes Updated";
            public static readonly string SubmitRequisition = "Submit Requisition";
            public static readonly string RequisitionConfirmation = "Requisition Confirmation";

            public static readonly string AddPriceBreak = "Add Price Break";
            public static readonly string ItemPricing = "Item Pricing";
            public static readonly string UnitCost = "Unit Cost";
            public static readonly string List = "List";
            public static readonly string Minimum = "Minimum";
            public static readonly string Quantity = "Quantity";
            public static readonly string Price = "Price";
            public static readonly string Max = "Max";
            public static readonly string StartQtyRequired = "Start quantity is required";
            public static readonly string StartQtyInvalid = "Start quantity is not valid";
            public static readonly string EndQtyRequired = "End quantity is required";
            public static readonly string EndQtyInvalid = "End quantity is not valid";
            public static readonly string QtyRangeInvalid = "Quantity range is not valid";
            public static readonly string PriceRequired = "Price is required";
            public static readonly string PriceInvalid = "Price is not valid";
            #endregion
            public static readonly string NoMessageItem = "There are no message item.";
            public static readonly string RemoveItemFromTheList = "Remove item from the list?";
            public static readonly string QuantityIsRequired = "Quantity is required or greater than 0.";

            public static readonly string Notification = "Notification";
            public static readonly string VendorManagedInventory = "Vendor Managed Inventory";
            public static readonly string Location = "Location";
            public static readonly string Locations = "Locations";
            public static readonly string Call = "Call";
            public static readonly string ChangeLocation = "Change Location";
            public static readonly string CurrentLocation = "Current Location";
            public static readonly string CountInventory = "Count Inventory";
            public static readonly string CreateOrder = "Create Order";
            /// <summary>
            /// Holds an embedded newline as well as the "{0}" placeholder. Both travel inside a
            /// batch, and the newline is not a separator there.
            /// </summary>
            public static readonly string EnterLocationNote = "Enter a location note by tapping\n'{0}' bellow";
            public static readonly string EditLocationNote = "Edit Location Note";
            public static readonly string ClearOrder = "Clear Order";
            public static readonly string OrderContents = "Order Contents";
            public static readonly string CountHistory = "Count History";
            public static readonly string SelectLocation = "Select Location";
            public static readonly string SearchLocation = "Search Location";
            public static readonly string History = "History";
            public static readonly string ProductInfo = "Product Info";
            public static readonly string PreviousCount = "Previous Count";
            public static readonly string PreviouseOrder = "Previous Order";
            public static readonly string CountQTY = "Count QTY";
            /// <summary>
            /// Its name differs from OrderQty in the quote group only in letter case, and C# treats
            /// the two as distinct fields. Both hold "Order QTY", so the text is read and counted
            /// twice.
            /// </summary>
            public static readonly string OrderQTY = "Order QTY";
            public static readonly string OrderSign = "Order #";
            public static readonly string ManufactureSign = "Manufacture #";
            public static readonly string BinNote = "Bin Note";
            public static readonly string BinSign = "Bin #";
            public static readonly string EnterBinNote = "Enter Bin Note";
            public static readonly string QTY = "QTY";
            public static readonly string AddToOrder = "Add To Order";
            public static readonly string Update = "Update";
            public static readonly string NewCount = "New Count";
            public static readonly string UpdatedBy = "Updated By";
            public static readonly string ViewAllBinNotes = "View all Bin Notes";
            public static readonly string ViewNote = "View note";
            public static readonly string ViewAllOrders = "View All Orders";
            /// <summary>
            /// This field lives in Keyword and is a different member from the outer Count method.
            /// Inside Keyword the simple name Count refers to this field, so code placed there has
            /// to qualify the method as LocalizationConstants.Count.
            /// </summary>
            public static readonly string Count = "Count";
            public static readonly string PreviousOrdersNotFound = "Orders placed at this location will appear here.";
            public static readonly string LocationNote = "Location Note";
            public static readonly string SaveLocationNote = "Save Location Note";
            public static readonly string LocationNoteUpdated = "Location Note Updated";
            /// <summary>
            /// Like every field here, its value is read afresh by each ToListQueryString call, and
            /// nothing in this class keeps the batches between calls.
            /// </summary>
            public static readonly string TotalSurcharges = "Total Surcharges";
        }
    }
}
