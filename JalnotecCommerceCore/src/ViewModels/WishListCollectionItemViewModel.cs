/*
 * Builds the display state for one wish list shown in a collection of wish lists. Prepare stores
 * the parameter's list and copies three settings flags. Initialize, which MvvmCross runs after
 * Prepare, turns them into permission flags and the localized updated-on and sharing texts. Each
 * of these is a bindable property whose setter raises a change notification, so a bound view
 * refreshes as Initialize assigns them. The private SelectWishList method passes the same WishList
 * object to the detail screen.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Extensions;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Linq.Expressions;
using System.Threading.Tasks;
using WishList = Jalnotec.Commerce.API.Services.Interfaces.WishList;

namespace Jalnotec.Commerce.Core.ViewModels
{
    /// <summary>
    /// Carries the list to show and the wish list settings; Prepare reads both, so neither may be
    /// null.
    /// </summary>
    public class WishListCollectionItemViewModelParameter
    {
        public WishList WishList { get; set; }
        
        public WishListSettings WishListSettings { get; set; }
    }

    public class WishListCollectionItemViewModel : MvxViewModel<WishListCollectionItemViewModelParameter>
    {
        private readonly IMvxNavigationService navigationService;
        private readonly IAppConfigurationService appConfigurationService;

        private bool allowEditingOfWishLists;
        private bool allowMultipleWishLists;
        private bool allowListSharing;
        private string updatedOnDisplay;
        private string listSharingDisplay;
        private WishList wishList;
        private bool canDeleteWishList;
        private bool canLeaveWishList;
        private bool canAddWishListToCart;

        public string UpdatedOnDisplay
        {
            get { return updatedOnDisplay; }
            set
            {
                updatedOnDisplay = value;
                RaisePropertyChanged(() => UpdatedOnDisplay);
            }
        }

        public string ListSharingDisplay
        {
            get { return listSharingDisplay; }
            set
            {
                listSharingDisplay = value;
                RaisePropertyChanged(() => ListSharingDisplay);
            }
        }

        public WishList WishList
        {
            get { return wishList; }
            set
            {
                wishList = value;
                RaisePropertyChanged(() => WishList);
            }
        }

        public bool CanDeleteWishList
        {
            get { return canDeleteWishList; }
            set
            {
                canDeleteWishList = value;
                RaisePropertyChanged(() => CanDeleteWishList);
            }
        }

        public bool CanLeaveWishList
        {
            get { return canLeaveWishList; }
            set
            {
                canLeaveWishList = value;
                RaisePropertyChanged(() => CanLeaveWishList);
            }
        }

        public bool CanAddWishListToCart
        {
            get { return canAddWishListToCart; }
            set
            {
                canAddWishListToCart = value;
                RaisePropertyChanged(() => CanAddWishListToCart);
            }
        }

        public WishListCollectionItemViewModel(IMvxNavigationService navigationService, IAppConfigurationService appConfigurationService)
        {
            this.navigationService = navigationService;
            this.appConfigurationService = appConfigurationService;
        }

        /// <summary>
        /// Only copies values. The three setting flags go into fields because Initialize needs them
        /// later, and the settings object itself is not kept.
        /// </summary>
        public override void Prepare(WishListCollectionItemViewModelParameter parameter)
        {
            WishList = parameter.WishList;

            allowEditingOfWishLists = parameter.WishListSettings.AllowEditingOfWishLists;
            allowMultipleWishLists = parameter.WishListSettings.AllowMultipleWishLists;
            allowListSharing = parameter.WishListSettings.AllowListSharing;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Delete is offered only for lists the user does not get through sharing, and leave
            // only for shared ones, so at most one of the two flags is true for a list.
            CanDeleteWishList = allowEditingOfWishLists && !wishList.IsSharedList;

            // A shared list whose ShareOption is "AllCustomerUsers" cannot be left, even when
            // editing is allowed.
            CanLeaveWishList = allowEditingOfWishLists && wishList.IsSharedList && wishList.ShareOption != "AllCustomerUsers";

            // This is the only awaited step, so the flags set above are already visible before the
            // configuration call returns.
            var hasCheckout = await appConfigurationService.HasCheckout();
            // For example, with checkout on and CanAddAllToCart true but zero lines, the flag
            // stays false.
            CanAddWishListToCart = hasCheckout && WishList.CanAddAllToCart && WishList.WishListLinesCount > 0;

            // The localized pattern receives the date formatted with the shared date format first,
            // then the name of who last updated the list.
            UpdatedOnDisplay = string.Format(LocalizationConstants.Keyword.UpdateBy.Localized(), WishList.UpdatedOn.ToString(CoreConstants.DateFormatString), WishList.UpdatedByDisplayName);

            ConstructListSharingDisplay();
        }

        /// <summary>
        /// Picks one sharing text, and only when both multiple lists and sharing are allowed;
        /// otherwise ListSharingDisplay keeps its prior value, null on first run. A list shared
        /// with the user shows SharedBy with the sharer's name. An owned list with, say, 3 shares
        /// shows SharedWith formatted with 3. An owned list with no shares shows Private.
        /// </summary>
        private void ConstructListSharingDisplay()
        {
            if (allowMultipleWishLists && allowListSharing)
            {
                if (WishList.IsSharedList || WishList.WishListSharesCount > 0)
                {
                    if (WishList.WishListSharesCount > 0 && !WishList.IsSharedList)
                    {
                        ListSharingDisplay = string.Format(LocalizationConstants.Keyword.SharedWith.Localized(), WishList.WishListSharesCount);
                        return;
                    }
                    if (WishList.IsSharedList)
                    {
                        ListSharingDisplay = string.Format(LocalizationConstants.Keyword.SharedBy.Localized(), WishList.SharedByDisplayName);
                        return;
                    }
                }
                else if (!WishList.IsSharedList && WishList.WishListSharesCount == 0)
                {
                    ListSharingDisplay = LocalizationConstants.Keyword.Private.Localized();
                    return;
                }
            }
        }

        private void SelectWishList()
        {
            // Opens the detail view model and hands it the current WishList as its navigation
            // parameter.
            navigationService.Navigate<WishList>(typeof(WishListDetailViewModel), WishList);
        }
    }
}
