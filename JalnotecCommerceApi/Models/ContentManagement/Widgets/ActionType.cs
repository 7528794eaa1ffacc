namespace Jalnotec.Commerce.API.Models.ContentManagement.Widgets
{
    /// <summary>
    /// What an action opens or does. Read through ActionConverter, so an unknown name is Unknown
    /// and the app leaves that action out. CountInventory and CreateOrder work on the current VMI
    /// location.
    /// </summary>
    public enum ActionType
    {
        Unknown,
        Categories,
        Brands,
        Orders,
        Invoices,
        Quotes,
        WishLists,
        SavedOrders,
        SavedPayments,
        Dealers,
        Vmi,
        CountInventory,
        CreateOrder,
        Settings,
        QuickOrder,
        ChangeCustomer,
        SignOut,
        ViewOnWebsite,
        PostCrashLog,
        DeveloperSettings
    }
}
