/*
 * Shows the languages the website service offers as a list of cell view models and marks the one
 * matching the localization service's current language as selected. Initialize runs the load once,
 * and ReloadLanguagesCommand reruns it wrapped in an MvxNotifyTask that the view can observe.
 * Tapping a different language asks the localization service to switch. On success it sets the
 * shop, search and account reload flags in the shared navigation state, moves the selection and
 * refreshes this screen's localized title. A change-language analytics event is tracked on every
 * tap, including a tap on the already selected language.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels.Settings
{
    public class LanguagesViewModel : ViewModelBase<LanguageCollectionModel>
    {
        private readonly ILocalizationService localizationService;
        private readonly INavigationState navigationState;
        /// <summary>
        /// Last language given to SetupCurrentLanguage; stays null until a load with at least one
        /// language or a successful change, and lets SelectLanguage skip a change when the tapped
        /// language is compared equal with !=.
        /// </summary>
        private Language currentLanguage;
        private MvxNotifyTask loadLanguagesNotifyTask;
        private MvxObservableCollection<LanguageCellViewModel> languages;

        /// <summary>
        /// Raises a change on every reload so the view can bind to the state of the newest load
        /// task.
        /// </summary>
        public MvxNotifyTask LoadLanguagesNotifyTask
        {
            get => loadLanguagesNotifyTask;
            private set
            {
                loadLanguagesNotifyTask = value;
                RaisePropertyChanged(() => LoadLanguagesNotifyTask);
            }
        }

        public MvxObservableCollection<LanguageCellViewModel> Languages
        {
            get => languages;
            set
            {
                languages = value;
                RaisePropertyChanged(() => Languages);
            }
        }

        public IMvxCommand<LanguageCellViewModel> SelectLanguageCommand { get; private set; }
        public IMvxCommand ReloadLanguagesCommand { get; private set; }
        protected override string ScreenName => AnalyticsConstants.ScreenNameLanguages;

        public LanguagesViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService, ILocalStorageService localStorageService, ILocalizationService localizationService, INavigationState navigationState, ISettingsService settingsService) : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.localizationService = localizationService;
            this.navigationState = navigationState;
            SelectLanguageCommand = new MvxAsyncCommand<LanguageCellViewModel>(SelectLanguage);
            ReloadLanguagesCommand = new MvxCommand(ReloadLanguages);
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            await LoadLanguages();
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();
            Title = LocalizationConstants.Keyword.Languages.Localized();
        }

        /// <summary>
        /// Offline and null results return early, but the finally block still clears IsLoading. A
        /// null or empty Languages list leaves the current Languages and selection untouched.
        /// Exceptions are tracked and swallowed, not rethrown.
        /// </summary>
        private async Task LoadLanguages()
        {
            try
            {
                RefreshOnlineStatus();

                if (IsOffline)
                {
                    ShowOfflineMessage = true;
                    return;
                }

                IsLoading = true;
                var languageCollection = await websiteService.GetLanguages();

                if (languageCollection == null)
                {
                    DisplayDataErrorPopup();
                    return;
                }

                // Dividers go only between cells. With three languages, index 0 gets only a bottom
                // divider, index 1 gets both, and index 2 gets only a top divider; a single
                // language gets neither.
                if (languageCollection?.Languages != null && languageCollection.Languages.Count > 0)
                {
                    var lastIndex = languageCollection.Languages.Count - 1;
                    var languageCollectionCellViewModel = new MvxObservableCollection<LanguageCellViewModel>();
                    for (var i = 0; i < languageCollection.Languages.Count; i++)
                    {
                        var languageCellItem = new LanguageCellViewModel
                        {
                            Language = languageCollection.Languages[i],
                        };

                        if (i != 0)
                        {
                            languageCellItem.ShouldShowTopDivider = true;
                        }

                        if (i != lastIndex)
                        {
                            languageCellItem.ShouldShowBottomDivider = true;
                        }

                        languageCollectionCellViewModel.Add(languageCellItem);
                    }

                    Languages = languageCollectionCellViewModel;
                    // Must follow the assignment above, because SetupCurrentLanguage walks
                    // Languages to set each cell's IsSelected flag.
                    SetupCurrentLanguage(localizationService.GetCurrentLanguage());
                }
            }
            catch (System.Exception exception)
            {
                trackingService?.TrackException(exception);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private async Task SelectLanguage(LanguageCellViewModel languageCellViewModel)
        {
            var selectedLanguage = languageCellViewModel.Language;

            // Tapping the current language skips the change and the loading state but still falls
            // through to the analytics event below.
            if (currentLanguage != selectedLanguage)
            {
                IsLoading = true;
                // When the change reports false, the reload flags, selection and text are left as
                // they were, and only IsLoading is reset.
                if (await localizationService.ChangeLanguage(selectedLanguage))
                {
                    // The shop screen consumes ShopShouldReloadKey on its next localization reload
                    // or first appearance, so it refetches content in the new language.
                    CMSPagesShouldReload();
                    SetupCurrentLanguage(selectedLanguage);
                    ReloadLocalization();
                }

                IsLoading = false;
            }

            var analyticsEvent = new AnalyticsEvent(AnalyticsConstants.EventChangeLanguage, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyLanguageId, selectedLanguage.Id)
                .WithProperty(AnalyticsConstants.EventPropertyLanguageCode, selectedLanguage.LanguageCode);
            trackingService.TrackEvent(analyticsEvent);
        }

        private void ReloadLanguages()
        {
            LoadLanguagesNotifyTask = MvxNotifyTask.Create(LoadLanguages);
        }

        private void SetupCurrentLanguage(Language language)
        {
            currentLanguage = language;

            // Matches cells by Id, not by reference. A null language passes null to Equals, so no
            // cell ends up selected.
            Languages.ForEach(o => { o.IsSelected = o.Language.Id.Equals(language?.Id); });
        }

        private void CMSPagesShouldReload()
        {
            navigationState.Set(CoreConstants.ShopShouldReloadKey, true);
            navigationState.Set(CoreConstants.SearchShouldReloadKey, true);
            navigationState.Set(CoreConstants.AccountShouldReloadKey, true);
        }
    }
}
