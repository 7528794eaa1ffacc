namespace Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation
{
    using Jalnotec.Commerce.Core.ViewModels.Menu;

    /// <summary>
    /// How the bill-to/ship-to screen was reached: the text of its confirm button, the tab to show
    /// once the choice is confirmed, how strictly a customer must be chosen, and whether the main
    /// screen is left as it is (true) or opened again (false) afterwards.
    /// </summary>
    public class BillToShipToViewModelParameter
    {
        public string ActionButtonTitle { get; set; }

        public TabIndex SelectedTabAfterBillToShipToConfirmation { get; set; }

        public BillToShipToSelectionMode SelectionMode { get; set; }

        public bool WillNotReloadMainViewModelAfterSignIn { get; set; }
    }
}
