namespace Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation
{
    /// <summary>
    /// This enum represent the entry point for the BillToShipToConfirmationViewModel
    /// </summary>
    public enum BillToShipToSelectionMode
    {
        /// <summary>
        /// This entry point is used when the authentication is the type of restricted 
        /// setting: "Restricted Login: Forces a user to select their Bill To account and Ship To destination 
        ///           before placing an order."
        /// </summary>
        RestrictedLoginBillToShipToSelection = 1,

        /// <summary>
        /// This entry point is used when the authentication is the type of restricted 
        /// setting: "Unrestricted Login: Allows a user to select their Bill To account and Ship To destination, 
        ///           but does not force the user to select them."
        /// </summary>
        UnrestrictedLoginBillToShipToSelection = 2,

        /// <summary> 
        /// This entry point is used when the user want to change the Bill To and/or Ship To settings
        /// </summary>
        ChangeOfCurrentBillToShipToSelection = 3
    }
}
