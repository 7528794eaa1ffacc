namespace Jalnotec.Commerce.Core.Services.Interfaces
{
    using System;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.Core.Helpers;
    using Jalnotec.Commerce.Core.Services.Interfaces.Enums;
    using Jalnotec.Commerce.Core.ViewModels.Menu;
    using Jalnotec.Commerce.Core.ViewModels.Products;
    using Jalnotec.Commerce.Core.ViewModels.Quote;
    using MvvmCross.ViewModels;

    public enum AlertAction
    {
        Ok,

        Cancel
    }

    /// <summary>
    /// These are the options that can be passed to the platform service "GoTo" function.
    /// </summary>
    public enum AppGoToOptions
    {
        /// <summary>
        /// The setting option is used to open the apps settings.
        /// </summary>
        Settings,

        LocationSettings
    }

    /// <summary>
    /// The Platform Service is responsable to interact between the User and the current device
    /// </summary>
    public interface IPlatformService
    {
        /// <summary>
        /// This returns the image path of the Image that should be used as a fallback for when cached images cannot be loaded to save bandwidth
        /// </summary>
        string ImageNotFoundImagePath { get; }

        /// <summary>
        /// Raised when ChosenHomeScreenQuickAction changes; a null value means no action is chosen.
        /// </summary>
        event EventHandler<HomeScreenQuickAction?> ChosenHomeScreenQuickActionPropertyChanged;

        HomeScreenQuickAction? ChosenHomeScreenQuickAction { get; set; }

        /// <summary>
        /// Displays No Result alert to the User
        /// </summary>
        void DisplayNoResultAlert(string title, string message, string ok);

        /// <summary>
        /// Displays an alert to the User
        /// </summary>
        /// <returns>Returns the user's response</returns>
        Task<AlertAction> DisplayAlertAsync(string title, string message, string ok, string cancel = null);

        /// <summary>
        /// Displays alert with text field entry to the User
        /// </summary>
        /// <returns>Returns to the callback entry text</returns>
        void DisplayTextFieldAlert(
            string title,
            string message,
            string ok,
            string cancel = null,
            Func<string, Task> callback = null,
            string textFieldPlaceholder = null,
            string textFieldText = null,
            bool isSecure = true);

        /// <summary>
        /// Displays not intrusive notification Toast
        /// </summary>
        void DisplayToast(string message, double durationSeconds = 3);

        /// <summary>
        /// Pair each call with RemoveLoadingIndicator.
        /// </summary>
        void DisplayLoadingIndicator();

        void RemoveLoadingIndicator();

        /// <summary>
        /// Shows the Tab based on the index
        /// </summary>
        void ShowTab(Type viewModelType);

        /// <summary>
        /// Selects a tab by its fixed TabIndex value.
        /// </summary>
        void ShowTab(TabIndex tabIndex);

        /// <summary>
        /// Call mobile browser for an url
        /// </summary>
        void DisplayUrl(string urlPath);

        /// <summary>
        /// Takes the user to various 'Go To' options e.g. settings.
        /// </summary>
        void GoTo(AppGoToOptions goToApp);

        /// <summary>
        /// Call tool menu platform
        /// </summary>
        void DisplayToolMenu(IToolMenu toolMenu, object anchorView = null);

        void ChangeHomeScreenQuickActionAvailability(HomeScreenQuickAction action, bool isAvailable);

        /// <summary>
        /// isOpen shows or hides the warehouse inventory view for the given product.
        /// </summary>
        void DisplayWarehouseInventory(bool isOpen, ProductWarehouseInventoryViewModel productWarehouseInventoryViewModel);

        void DisplayQuotePricing(QuoteLinePricingViewModel quoteLine);

        void UpdateAppTintColor();
    }
}
