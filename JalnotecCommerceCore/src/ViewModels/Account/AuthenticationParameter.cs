/*
 * Carries sign-in navigation options: whether to reload the main view model, which tab to select,
 * domain button visibility, bill-to/ship-to mode, storefront access and a password.
 */
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Menu;

namespace Jalnotec.Commerce.Core.ViewModels.Account
{
    public class AuthenticationParameter
    {
        public string Password;

        public bool WillNotReloadMainViewModelAfterSignIn { set; get; }

        public TabIndex SelectedTabAfterSignIn { set; get; }

        public bool DomainSelectButtonVisible { set; get; }

        public BillToShipToSelectionMode BillToShipToSelectionModeAfterSignIn { set; get; }

        public string StorefrontAccess { set; get; }
    }
}
