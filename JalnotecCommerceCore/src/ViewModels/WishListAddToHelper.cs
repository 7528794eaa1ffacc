/*
 * Adds a collection of lines to a wish list, choosing the target by the wish list settings. When
 * multiple lists are allowed, SetupAddToListPresentation opens the list picker screen with the
 * collection, the callback and the message flag. Otherwise it uses the first existing list, or
 * creates one, and calls AddToWishlist directly. AddToWishlist performs the add and reports the
 * outcome with toasts.
 */
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Navigation;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels
{
    public static class WishListAddToHelper
    {
        public static async Task SetupAddToListPresentation(
            WishListAddToCartCollection wishListAddToCartCollection,
            ISettingsService settingsService,
            IMvxNavigationService navigationService,
            IWishListService wishListService,
            IPlatformService platformService,
            IWebsiteService websiteService,
            Action successCallback = null,
            bool hideMessage = false)
        {
            var settings = await settingsService.GetWishListSettingAsync();
            // Missing settings are handled like single-list mode, so no picker is shown.
            if (settings != null && settings.AllowMultipleWishLists)
            {
                await navigationService.Navigate<WishListAddToViewModel, WishListAddToParameter, WishListAddToResult>(new WishListAddToParameter
                {
                    WishListAddToCartCollection = wishListAddToCartCollection,
                    AddToListSuccessCallback = successCallback,
                    HideMessage = hideMessage
                });
            }
            else
            {
                WishList targetWishList;
                var wishLists = await wishListService.GetWishLists();
                // A null response and an empty collection both lead to creating a new list.
                if (wishLists?.WishListCollection != null && wishLists.WishListCollection.Count > 0)
                {
                    targetWishList = wishLists.WishListCollection.First();
                }
                else
                {
                    targetWishList = await wishListService.CreateWishList(string.Empty, string.Empty);
                }

                await AddToWishlist(wishListAddToCartCollection, targetWishList, wishListService, websiteService, platformService, successCallback, hideMessage);
            }
        }

        public static async Task AddToWishlist(
            WishListAddToCartCollection wishListAddToCartCollection,
            WishList wishList,
            IWishListService wishListService,
            IWebsiteService websiteService,
            IPlatformService platformService,
            Action successCallback = null,
            bool hideMessage = false)
        {
            // Returns with no toast and no callback, so a null list, for example when creation
            // above yields null, ends the flow silently.
            if (wishList == null)
            {
                return;
            }

            var result = await wishListService.AddWishListLinesToWishList(wishList.Id, wishListAddToCartCollection);
            if (result)
            {
                // The callback runs only on success and before the success message is fetched.
                successCallback?.Invoke();

                if (!hideMessage)
                {
                    var successMessage = await websiteService.GetSiteMessage(SiteMessageConstants.NameWishListProductAdded, SiteMessageConstants.DefaultValueWishListProductAdded);
                    platformService.DisplayToast(successMessage, 2);
                }
            }
            else
            {
                // A failure always shows a toast, even when hideMessage is true.
                platformService.DisplayToast(LocalizationConstants.Keyword.FailedToAddToList.Localized(), 3);
            }
        }
    }

    public class WishListAddToParameter
    {
        /// <summary>
        /// Public fields carried from SetupAddToListPresentation into
        /// WishListAddToViewModel.Prepare.
        /// </summary>
        public WishListAddToCartCollection WishListAddToCartCollection;
        public Action AddToListSuccessCallback;
        public bool HideMessage;
    }

    public class WishListAddToResult
    {
        /// <summary>
        /// The picker's GoBack closes with an instance whose WishList is left null.
        /// </summary>
        public WishList WishList { get; set; }
    }
}
