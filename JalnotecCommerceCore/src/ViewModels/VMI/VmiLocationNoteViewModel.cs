/*
 * Edits the free-text note of one VMI location and saves it through the VMI locations service.
 * Prepare stores the location passed in by navigation. Initialize sets the localized texts and
 * builds one section holding a single editable note cell, and Save copies the cell text back into
 * that model. A successful save flags the VMI main page for reload through the navigation state,
 * stores the location as the current one and closes this page; Cancel closes with a cancel result.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Widgets;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels.VMI
{
    public class VmiLocationNoteViewModel : ViewModelBase<VmiLocationModel, DefaultResult>
    {
        private readonly IVmiLocationsService vmiLocationService;
        private readonly IVmiService vmiService;
        private readonly INavigationState navigationState;
        /// <summary>
        /// Keeps the single note cell so Save can read what the user typed.
        /// </summary>
        private DefaultTextViewCellViewModel locationNoteValue;
        /// <summary>
        /// The model passed to Prepare; Save changes its Note in place.
        /// </summary>
        private VmiLocationModel vmiLocation;

        private ListViewGroupViewModel sections;
        private string saveButtonText;

        private MvxAsyncCommand saveCommand;

        public ListViewGroupViewModel Sections
        {
            get => sections;
            set
            {
                sections = value;
                RaisePropertyChanged(() => Sections);
            }
        }

        public string SaveButtonText
        {
            get => saveButtonText;
            set
            {
                saveButtonText = value;
                RaisePropertyChanged(() => SaveButtonText);
            }
        }

        public MvxAsyncCommand SaveCommand => saveCommand = saveCommand ?? new MvxAsyncCommand(Save);

        public VmiLocationNoteViewModel(
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            INavigationState navigationState,
            ICartLineService cartLineService,
            ILocalStorageService localStorageService,
            ISettingsService settingsService,
            IVmiLocationsService vmiLocationsService,
            IVmiService vmiService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.navigationState = navigationState;
            vmiLocationService = vmiLocationsService;
            this.vmiService = vmiService;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            ReloadLocalization();
            ReloadDataSource();
        }

        public override void Prepare(VmiLocationModel parameter)
        {
            // Stored before Initialize runs, because ReloadDataSource prefills the note cell from
            // it.
            vmiLocation = parameter;
        }

        protected override async void Cancel()
        {
            await navigationService.Close(this, new DefaultResult { IsCancel = true });
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            this.Title = LocalizationConstants.Keyword.LocationNote.Localized();
            CancelButtonText = LocalizationConstants.Keyword.Cancel.Localized();
            SaveButtonText = LocalizationConstants.Keyword.Save.Localized();
        }

        private void ReloadDataSource()
        {
            // The cell is multiline, editable and focused on open, and limited to 2000 characters.
            // It is prefilled with the existing note, which is null if no location was passed.
            locationNoteValue = new DefaultTextViewCellViewModel()
            {
                CharactersLimit = 2000,
                KeyboardType = KeyboardType.Default,
                Value = this.vmiLocation?.Note,
                IsEditable = true,
                IsBorderHidden = false,
                IsFocus = true,
                IsMultiline = true
            };

            var cells = new MvxObservableCollection<object>
            {
                locationNoteValue
            };

            Sections = new ListViewGroupViewModel
            {
                SectionViewModels = new MvxObservableCollection<CellGroupViewModel>
                {
                    new CellGroupViewModel { Cells = cells }
                }
            };
        }

        private async Task Save()
        {
            // Without a location there is nothing to save, so the command returns without showing
            // any message.
            if (vmiLocation is null) return;

            // The note is written into the model before the request, so the in-memory model keeps
            // the new text even when the save returns null.
            vmiLocation.Note = locationNoteValue?.Value;
           
            platformService.DisplayLoadingIndicator();
            var result = await vmiLocationService.SaveVmiLocation(vmiLocation);
            // A null result counts as failure: a toast is shown and the page stays open so the
            // user can try again.
            if (result is null)
            {
                platformService.DisplayToast(LocalizationConstants.Keyword.Failed.Localized());
            }
            else
            {
                platformService.DisplayToast(LocalizationConstants.Keyword.LocationNoteUpdated.Localized());
                // VmiMainViewModel reads this flag the next time it appears, reloads its content
                // and removes the flag.
                navigationState.Set(CoreConstants.VMILocationShouldReloadKey, true);     
                vmiService.SaveCurrentVmiLocation(vmiLocation);
                await navigationService.Close(this);
            }
            // Reached on both paths; after a successful save this runs after the page has closed.
            platformService.RemoveLoadingIndicator();
        }
    }
}
