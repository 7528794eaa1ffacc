using Jalnotec.Commerce.Core.ViewModels.Menu;

namespace Jalnotec.Commerce.Core.ViewModels.Account
{
    /// <summary>
    /// Where the welcome page of a sign-in-only store was opened from, and the tab to show once
    /// the user has signed in.
    /// </summary>
    public class LandingScreenModelParameter
    {
        public TabIndex SelectedTabAfterSignIn { get; set; }

        public SignInSelectionMode SignInSelectionMode { get; set; }
    }
}
