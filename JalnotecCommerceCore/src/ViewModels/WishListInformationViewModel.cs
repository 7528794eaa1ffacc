/*
 * Drives a screen that either shows an existing wish list or creates a new one. Prepare stores the
 * passed list and layout type, Initialize reads the wish-list settings, then
 * LoadWishListInformation builds the cell groups and header whose buttons run the save and cancel
 * commands. In Information mode it shows the name, a read-only details block and the description,
 * and edits are allowed only when settings permit them and the list is not shared with the user.
 * In CreateNewList mode it shows only the name and description. Saving either creates a list
 * through the service or updates the existing one when the trimmed text differs, then closes with
 * the resulting list.
 */
using Jalnotec.Commerce.API.Services;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels
{
    /// <summary>
    /// Navigation input: the list to show and which of the two layouts to build.
    /// </summary>
    public class WishListInformationViewModelParameter
    {
        public WishList WishList { get; set; }
        public WishListInformationPresentationType PresentationType { get; set; }
    }

    /// <summary>
    /// Returned when the screen closes; UpdatedWishList stays null whenever the screen is
    /// cancelled.
    /// </summary>
    public class WishListInformationViewModelResult
    {
        public WishList UpdatedWishList { get; set; }
    }

    public class WishListInformationViewModel : ViewModelBase<WishListInformationViewModelParameter, WishListInformationViewModelResult>
    {
        private readonly IWishListService wishListService;
        /// <summary>
        /// Both cell view models are recreated on every LoadWishListInformation call; SaveChanges
        /// and HasChanges read the user's text from them, so they must be built before either
        /// command runs.
        /// </summary>
        protected DefaultTextCellViewModel nameItemViewModel;
        protected DefaultTextViewCellViewModel descriptionItemViewModel;

        private WishList wishList;
        private WishListInformationPresentationType presentationType;
        private BaseNavigationHeaderViewModel headerViewModel;
        private MvxAsyncCommand cancelChangesCommand;
        private MvxAsyncCommand saveChangesCommand;
        private ListViewGroupViewModel sections;
        /// <summary>
        /// Set in Initialize from the settings; LoadWishListInformation fetches the setting again
        /// rather than reading this field.
        /// </summary>
        private bool allowEditingOfWishLists;

        protected override string ScreenName => AnalyticsConstants.ScreenNameListDetail;
        public BaseNavigationHeaderViewModel HeaderViewModel
        {
            get => headerViewModel;
            set
            {
                headerViewModel = value;
                RaisePropertyChanged(() => HeaderViewModel);
            }
        }

        public MvxAsyncCommand CancelChangesCommand
        {
            get
            {
                // Created once and then reused, so every header built by LoadWishListInformation
                // binds the same command instance.
                cancelChangesCommand = cancelChangesCommand ?? (cancelChangesCommand = new MvxAsyncCommand(CancelChanges));
                return cancelChangesCommand;
            }
        }

        public MvxAsyncCommand SaveChangesCommand
        {
            get
            {
                saveChangesCommand = saveChangesCommand ?? (saveChangesCommand = new MvxAsyncCommand(SaveChanges));
                return saveChangesCommand;
            }
        }

        public ListViewGroupViewModel Sections
        {
            get => sections;
            set
            {
                sections = value;
                RaisePropertyChanged(() => Sections);
            }
        }

        public WishListInformationViewModel(
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ICartLineService cartLineService,
            IWishListService wishListService,
            ISessionService sessionService,
            ISettingsService settingsService,
            ILocalStorageService localStorageService) : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.wishListService = wishListService;
        }

        /// <summary>
        /// Runs before Initialize in the MvvmCross lifecycle, so both fields are set by the time
        /// the sections are built; the parameter itself must not be null.
        /// </summary>
        public override void Prepare(WishListInformationViewModelParameter parameter)
        {
            wishList = parameter.WishList;
            presentationType = parameter.PresentationType;
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // No list is passed when creating one, so a list-view event is tracked only for an
            // existing list.
            if (wishList != null)
            {
                var screenViewEvent = new AnalyticsEvent(AnalyticsConstants.EventViewListInformation, ScreenName)
                    .WithProperty(AnalyticsConstants.EventPropertyListId, wishList.Id.ToString());

                trackingService.TrackEvent(screenViewEvent);
            }
        }

        public async override Task Initialize()
        {
            await base.Initialize();

            // get settings
            var wishListSettings = await settingsService.GetWishListSettingAsync();
            // A null settings object or a missing flag both count as false.
            allowEditingOfWishLists = wishListSettings?.AllowEditingOfWishLists == true;

            // LoadWishListInformation is async void, so Initialize returns without waiting for it;
            // in Information mode Sections is set only after its own settings call completes.
            LoadWishListInformation();
        }

        protected async void LoadWishListInformation()
        {
            var sectionViewModels = new MvxObservableCollection<CellGroupViewModel>();

            // The name is limited to 100 characters, and the hint text is formatted with that same
            // limit; without a list the field starts empty.
            nameItemViewModel = new DefaultTextCellViewModel
            {
                KeyboardType = KeyboardType.Default,
                InfoText = string.Format(LocalizationConstants.Keyword.MaxCharacters.Localized(), 100),
                Value = wishList == null ? string.Empty : wishList.Name.Trim(),
                CharactersLimit = 100,
                IsValid = true
            };

            sectionViewModels.Add(new CellGroupViewModel
            {
                GroupTitle = LocalizationConstants.Keyword.ListName.Localized(),
                Cells = new MvxObservableCollection<object>
                {
                    nameItemViewModel
                }
            });

            // Stays true in CreateNewList mode, so both fields can be edited when a list is being
            // created.
            var allowChangeWishlist = true;

            // This branch reads wishList members without a null check, so Information mode needs a
            // list.
            if (presentationType == WishListInformationPresentationType.Information)
            {
                // The back arrow runs CancelChanges, which asks before discarding edited text.
                this.HeaderViewModel = new BaseNavigationHeaderViewModel
                {
                    Title = LocalizationConstants.Keyword.ListInformation.Localized(),
                    HasBackButton = true,
                    RightButtonTitle = LocalizationConstants.Keyword.Save.Localized(),
                    RightButtonCommand = SaveChangesCommand,
                    LeftButtonCommand = CancelChangesCommand
                };

                var wishListSettings = await settingsService.GetWishListSettingAsync();
                // Example: editing is allowed in settings but the list is shared with this user,
                // so this is false and both name and description become read-only.
                allowChangeWishlist = wishListSettings?.AllowEditingOfWishLists == true && !wishList.IsSharedList;
                nameItemViewModel.IsEditable = allowChangeWishlist;

                var details = new List<KeyValueCellViewModel>
                {
                    new KeyValueCellViewModel
                    {
                        // Combines the update date, formatted with CoreConstants.DateFormatString,
                        // and the updater's display name through the UpdateOnBy format string.
                        Key = LocalizationConstants.Keyword.ListUpdated.Localized(),
                        Value = string.Format(LocalizationConstants.Keyword.UpdateOnBy.Localized(), this.wishList.UpdatedOn.ToString(CoreConstants.DateFormatString), this.wishList.UpdatedByDisplayName),
                    }
                };

                string usersShared = string.Empty;

                // An owned list with three shares shows SharedWith formatted with 3. A list shared
                // to this user shows SharedBy. An unshared list with a share count of zero shows
                // Private.
                if ((wishList.IsSharedList || wishList.WishListSharesCount > 0))
                {
                    if (wishList.WishListSharesCount > 0 && !wishList.IsSharedList)
                    {
                        usersShared = string.Format(LocalizationConstants.Keyword.SharedWith.Localized(), wishList.WishListSharesCount);
                    }
                    else if (wishList.IsSharedList)
                    {
                        usersShared = LocalizationConstants.Keyword.SharedBy.Localized();
                    }
                }
                else if (!wishList.IsSharedList && wishList.WishListSharesCount == 0)
                {
                    usersShared = LocalizationConstants.Keyword.Private.Localized();
                }

                details.Add(new KeyValueCellViewModel
                {
                    Key = LocalizationConstants.Keyword.UsersShared.Localized(),
                    Value = usersShared,
                });

                // This format string is localized like the other keys here.
                details.Add(new KeyValueCellViewModel
                {
                    Key = LocalizationConstants.Keyword.Products.Localized(),
                    Value = string.Format(LocalizationConstants.Keyword.Items.Localized(), this.wishList.WishListLinesCount)
                });

                // The three key/value rows are shown together inside a single dictionary cell
                // under the ListDetails group.
                var dictVm = new DictionaryCellViewModel
                {
                    Data = details
                };

                sectionViewModels.Add(new CellGroupViewModel
                {
                    GroupTitle = LocalizationConstants.Keyword.ListDetails.Localized(),
                    Cells = new MvxObservableCollection<object>
                    {
                        dictVm
                    }
                });
            }
            else if (presentationType == WishListInformationPresentationType.CreateNewList)
            {
                // In create mode there is no back arrow; the left Cancel button closes the screen
                // directly, without the discard prompt.
                this.HeaderViewModel = new BaseNavigationHeaderViewModel()
                {
                    Title = LocalizationConstants.Keyword.CreateNewList.Localized(),
                    HasBackButton = false,
                    RightButtonTitle = LocalizationConstants.Keyword.Create.Localized(),
                    RightButtonCommand = SaveChangesCommand,
                    LeftButtonTitle = LocalizationConstants.Keyword.Cancel.Localized(),
                    LeftButtonCommand = new MvxAsyncCommand(Cancel)
                };
            }

            // The description is limited to 300 characters, and it can be edited under the same
            // rule as the name.
            descriptionItemViewModel = new DefaultTextViewCellViewModel
            {
                KeyboardType = KeyboardType.Default,
                InfoText = string.Format(LocalizationConstants.Keyword.MaxCharacters.Localized(), 300),
                Value = wishList == null ? string.Empty : wishList.Description.Trim(),
                CharactersLimit = 300,
                IsValid = true,
                IsEditable = allowChangeWishlist
            };

            sectionViewModels.Add(new CellGroupViewModel
            {
                GroupTitle = LocalizationConstants.Keyword.DescriptionOptional.Localized(),
                Cells = new MvxObservableCollection<object>
                {
                    descriptionItemViewModel
                }
            });

            var sectionVm = new ListViewGroupViewModel
            {
                SectionViewModels = sectionViewModels
            };

            // Assigned once after all the groups are built, so the view gets a single change
            // notification for the whole list.
            Sections = sectionVm;
        }

        /// <summary>
        /// Closes with an empty result, which the caller receives as no updated list.
        /// </summary>
        private async Task Cancel()
        {
            await navigationService.Close(this, new WishListInformationViewModelResult());
        }

        /// <summary>
        /// Prompts only when the trimmed name or description differs from the stored list. Choosing
        /// Cancel in the alert keeps the screen open with the edits in place.
        /// </summary>
        protected async Task CancelChanges()
        {
            // If ListName or ListDescription has been changed, discard any changes
            if (HasChanges())
            {
                // Ask the user whether to discard the changes
                var result = await platformService.DisplayAlertAsync(string.Empty, LocalizationConstants.Keyword.DiscardChanges.Localized(), LocalizationConstants.Keyword.Discard.Localized(), LocalizationConstants.Keyword.Cancel.Localized());
                if (result == Services.Interfaces.AlertAction.Ok)
                {
                    // Go back without updating the list information
                    await navigationService.Close(this, new WishListInformationViewModelResult());
                }
            }
            else
            {
                // Go back without updating the list information
                await navigationService.Close(this, new WishListInformationViewModelResult());
            }
        }

        protected async Task SaveChanges()
        {
            // Validation sets IsValid on the cell. An empty name shows an error alert and moves
            // focus back to the name field.
            nameItemViewModel.ValidateRequiredValue(LocalizationConstants.Keyword.EnterListName.Localized());
            if (!nameItemViewModel.IsValid)
            {
                platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), LocalizationConstants.Keyword.EnterListName.Localized(), LocalizationConstants.Keyword.OK.Localized());
                this.nameItemViewModel.IsFocus = true;
                return;
            }

            if (presentationType == WishListInformationPresentationType.CreateNewList)
            {
                IsLoading = true;

                this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventCreateList, ScreenName));

                var name = nameItemViewModel.Value.Trim();
                var description = descriptionItemViewModel.Value.Trim();

                // The response is checked in order: a null response shows a generic error, a
                // non-empty extracted error shows that message, and otherwise a returned model
                // closes the screen with it. With neither an error nor a model, the screen stays
                // open.
                ServiceResponse<WishList> deserializedWishList = await this.wishListService.CreateWishListWithErrorMessage(name, description);
                // Cleared before the result is inspected, so the loading state ends on every
                // branch.
                IsLoading = false;

                if (deserializedWishList == null)
                {
                    platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), LocalizationConstants.Keyword.SomethingWentWrong.Localized(), LocalizationConstants.Keyword.OK.Localized());
                    return;
                }
                else if (!string.IsNullOrEmpty(deserializedWishList.Error?.ExtractErrorMessage()))
                {
                    platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), deserializedWishList.Error?.ExtractErrorMessage(), LocalizationConstants.Keyword.OK.Localized());
                    return;
                }
                else if (deserializedWishList.Model != null)
                {
                    await navigationService.Close(this, new WishListInformationViewModelResult { UpdatedWishList = deserializedWishList.Model });
                }
            }
            else if (presentationType == WishListInformationPresentationType.Information)
            {
                // The service is called only when the trimmed text differs; otherwise the screen
                // closes with the list unchanged.
                if (HasChanges())
                {
                    IsLoading = true;

                    // The passed list object is modified before the service call and keeps these
                    // values even if the update returns null.
                    wishList.Name = nameItemViewModel.Value.Trim();
                    wishList.Description = descriptionItemViewModel.Value.Trim();

                    var updatedWishList = await this.wishListService.UpdateWishList(wishList);
                    IsLoading = false;

                    if (updatedWishList == null)
                    {
                        platformService.DisplayToast(LocalizationConstants.Keyword.UpdateFailed.Localized());
                        return;
                    }
                    platformService.DisplayToast(LocalizationConstants.Keyword.ListUpdated.Localized());
                }

                // Closes with the locally edited list object rather than with the object returned
                // by UpdateWishList.
                await navigationService.Close(this, new WishListInformationViewModelResult { UpdatedWishList = wishList });
            }
        }

        /// <summary>
        /// Compares trimmed values, so "Tools " against "Tools" is not a change. Needs a non-null
        /// list and both cells to exist.
        /// </summary>
        private bool HasChanges()
        {
            bool hasChanges = false;

            if (!wishList.Name.Trim().Equals(nameItemViewModel.Value.Trim()))
            {
                hasChanges = true;
            }

            if (!wishList.Description.Trim().Equals(descriptionItemViewModel.Value.Trim()))
            {
                hasChanges = true;
            }

            return hasChanges;
        }

        /// <summary>
        /// Rebuilds every cell, so titles and buttons pick up the new language, and the field
        /// values are reset from the stored list.
        /// </summary>
        protected override void ReloadLocalization()
        {
            this.LoadWishListInformation();
        }
    }
}
