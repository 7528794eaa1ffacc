/*
 * Drives the details screen for a quote that is still in the requested stage. It adds an
 * expiration-date cell above the base list, a footer with Quote All and Delete, and matching
 * overflow menu items. SubmitRequestedQuote checks the chosen date, stamps the quote as awaiting
 * approval and hands off to the base SubmitQuote. The expirationDate field is seeded from the
 * quote, updated by the date picker through ExpirationDate, and read at submit time.
 * CreateViewModelsIfNeeded must run before UpdateDataSource or the ExpirationDate setter, because
 * both use the child view models it builds.
 */
using System;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using QuoteStatusDto = Jalnotec.Commerce.API.Models.QuoteStatus;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    public class QuoteDetailsRequestedViewModel : BaseQuoteDetailsViewModel
    {
        /// <summary>
        /// Built once by CreateExpirationDateIfNeeded and null before that, so the ExpirationDate
        /// setter and SubmitRequestedQuote depend on that call having run first.
        /// </summary>
        DefaultSubtitleCellViewModel expirationDateViewModel;
        protected QuoteDetailsFooterViewModel footerViewModel;
        MvxAsyncCommand submitQuoteCommand;
        string submitQuoteTitle;
        bool shouldPresentExpirationDatePickUpOptions;
        /// <summary>
        /// The working expiration date, kept apart from Quote.ExpirationDate until
        /// SubmitRequestedQuote copies it back.
        /// </summary>
        DateTimeOffset? expirationDate;
        string expirationDateRequireSiteMessage;
        string pastExpirationDateSiteMessage;

        /// <summary>
        /// Created on first read and reused after that, so every binding shares one command
        /// instance.
        /// </summary>
        public MvxAsyncCommand SubmitQuoteCommand =>
            submitQuoteCommand = submitQuoteCommand ?? new MvxAsyncCommand(SubmitRequestedQuote);

        public string SubmitQuoteTitle
        {
            get => submitQuoteTitle;
            set
            {
                submitQuoteTitle = value;
                RaisePropertyChanged(() => SubmitQuoteTitle);
            }
        }

        public bool ShouldPresentExpirationDatePickUpOptions
        {
            get => shouldPresentExpirationDatePickUpOptions;
            set
            {
                shouldPresentExpirationDatePickUpOptions = value;
                RaisePropertyChanged(() => ShouldPresentExpirationDatePickUpOptions);
            }
        }

        /// <summary>
        /// Raises no PropertyChanged; the view sees the change only through the cell's Value.
        /// </summary>
        public DateTimeOffset? ExpirationDate
        {
            get => expirationDate;
            set
            {
                expirationDate = value;
                // Assigning null clears the stored date but leaves the cell showing its previous
                // text.
                if (expirationDate != null)
                {
                    // Converts to local time before formatting, so the picked date shows in the
                    // device's time zone.
                    expirationDateViewModel.Value = expirationDate.GetValueOrDefault().ToLocalTime()
                        .ToString(CoreConstants.DateFormatFullMonthString);
                }
            }
        }

        public string ExpirationDateRequireSiteMessage
        {
            get => expirationDateRequireSiteMessage;
            set
            {
                expirationDateRequireSiteMessage = value;
                RaisePropertyChanged(() => ExpirationDateRequireSiteMessage);
            }
        }

        public string PastExpirationDateSiteMessage
        {
            get => pastExpirationDateSiteMessage;
            set
            {
                pastExpirationDateSiteMessage = value;
                RaisePropertyChanged(() => PastExpirationDateSiteMessage);
            }
        }

        public override string ItemMenuLabel =>
            LocalizationConstants.Keyword.Quote.Localized();

        public override bool ShowItemMenuButton => true;

        /// <summary>
        /// True only for a sales person whose quote has a non-empty status other than
        /// AwaitingApproval, compared case-insensitively. Once SubmitRequestedQuote sets that
        /// status, this turns false.
        /// </summary>
        public override bool CanBeSubmittedOrDeleted => IsSalesPerson && !string.IsNullOrEmpty(Quote?.Status)
            && !Quote.Status.Equals(QuoteStatusDto.AwaitingApproval.ToString(), StringComparison.OrdinalIgnoreCase);

        public QuoteDetailsRequestedViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService,
            ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, INetworkService networkService,
            IPlatformService platformService, IMvxNavigationService navigationService, ILocalStorageService localStorageService,
            ICartLineService cartLineService, IQuoteService quoteService, IQuoteLineService quoteLineService, ISettingsService settingsService,
            ILocatorService locatorService, INavigationState navigationState, ISessionService sessionService, IAuthenticationService authenticationService, 
            ICartService cartService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService,
                navigationService, localStorageService, cartLineService, quoteService, quoteLineService, settingsService, locatorService, navigationState, 
                sessionService, authenticationService, cartService)
        {
        }

        public override void CreateViewModelsIfNeeded()
        {
            // Runs the base first, so Quote and the base view models exist before the date cell
            // reads Quote.
            base.CreateViewModelsIfNeeded();

            CreateExpirationDateIfNeeded();
            CreateFooterViewModelIfNeeded();
        }

        /// <summary>
        /// Declared async void, so the base method returns before the two awaited site messages
        /// arrive, and callers cannot wait for them.
        /// </summary>
        protected override async void ReloadLocalization()
        {
            base.ReloadLocalization();

            ExpirationDateRequireSiteMessage = await websiteService.GetSiteMessage(
                SiteMessageConstants.NameRfqNoExpirationDate, SiteMessageConstants.DefaultValueRfqNoExpirationDate);

            PastExpirationDateSiteMessage = await websiteService.GetSiteMessage(
                SiteMessageConstants.NameRfqPastExpirationDate, SiteMessageConstants.DefaultValueRfqPastExpirationDate);

            SubmitQuoteTitle = LocalizationConstants.Keyword.SubmitSalesQuote.Localized();
        }

        protected override IToolMenu GetOverflowToolMenu()
        {
            var toolMenu = base.GetOverflowToolMenu();
            // Quote All goes in at index 0 so it leads the menu, and Delete goes at the end, after
            // the base items.
            if (CanBeSubmittedOrDeleted == true)
            {
                //Quote All
                toolMenu.Items.Insert(0, new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.QuoteAll.Localized(),
                    Action = () => QuoteAll()
                });

                //Delete Quote
                toolMenu.Items.Add(new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.DeleteSalesQuote.Localized(),
                    Action = () => DeleteQuote()
                });
            }
            return toolMenu;
        }

        public override void UpdateDataSource(MvxObservableCollection<CellGroupViewModel> list)
        {
            // With a null list no date cell is added, but DataSource is still replaced, with null
            // sections.
            if (list != null)
            {
                // Inserts into the caller's collection, putting the untitled date group at the
                // top.
                list.Insert(0, new CellGroupViewModel
                {
                    GroupTitle = string.Empty,
                    Cells = new MvxObservableCollection<object>
                    {
                        expirationDateViewModel
                    }
                });
            }

            // Copied on every refresh so the footer follows the current quote status.
            footerViewModel.CanBeSubmittedOrDeleted = CanBeSubmittedOrDeleted;
            DataSource = new ListViewGroupViewModel
            {
                SectionViewModels = list,
                FooterViewModel = footerViewModel
            };
        }

        void CreateExpirationDateIfNeeded()
        {
            // Later calls keep the first title and value, even if Quote has changed since.
            if (expirationDateViewModel != null)
            {
                return;
            }

            // Shows the select-date prompt when the quote has no expiration. HasAction is fixed
            // here from CanBeSubmittedOrDeleted and is later switched off only by
            // SubmitRequestedQuote.
            expirationDateViewModel = new DefaultSubtitleCellViewModel
            {
                Title = LocalizationConstants.Keyword.QuoteExpiration.Localized(),
                Value = Quote?.ExpirationDate == null
                    ? LocalizationConstants.Keyword.SelectDate.Localized()
                    : Quote.ExpirationDate.Value.ToString(CoreConstants.DateFormatFullMonthString),
                HasAction = CanBeSubmittedOrDeleted,
                ActionLink = new MvxAsyncCommand(ChangeExpirationDate)
            };

            if (Quote != null && Quote.IsJobQuote)
            {
                expirationDateViewModel.Title = LocalizationConstants.Keyword.JobExpiration.Localized();
            }

            // Writes the field rather than the property, because the cell value was already set
            // above.
            expirationDate = Quote?.ExpirationDate;
        }

        void CreateFooterViewModelIfNeeded()
        {
            if (footerViewModel != null)
            {
                return;
            }

            footerViewModel = new QuoteDetailsFooterViewModel
            {
                SubmitCommand = new MvxAsyncCommand(QuoteAll),
                SubmitTitle = LocalizationConstants.Keyword.QuoteAll.Localized(),
                DeleteCommand = new MvxAsyncCommand(DeleteQuote),
                DeleteTitle = LocalizationConstants.Keyword.DeleteSalesQuote.Localized()
            };
        }

        async Task ChangeExpirationDate()
        {
            // Setting true and then false raises two notifications in a row, which the view can
            // use as a one-shot signal to open the picker. The flag then rests at false.
            ShouldPresentExpirationDatePickUpOptions = true;
            ShouldPresentExpirationDatePickUpOptions = false;
        }

        async Task SubmitRequestedQuote()
        {
            // Clears any earlier error so a passing submission shows none.
            expirationDateViewModel.ErrorMessage = null;

            // With no date, the cell is marked invalid, an alert is shown, and the quote is left
            // unchanged.
            if (expirationDate == null)
            {
                expirationDateViewModel.IsValid = false;
                expirationDateViewModel.ErrorMessage = ExpirationDateRequireSiteMessage;
                platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), ExpirationDateRequireSiteMessage, LocalizationConstants.Keyword.OK.Localized());
                return;
            }

            // Compares calendar days only, so a date of today passes. Yesterday raises a confirm
            // alert, where Cancel aborts and any other result continues.
            if (expirationDate != null && expirationDate.Value.Date < DateTime.Now.Date)
            {
                var alertResult = await platformService.DisplayAlertAsync(
                    string.Empty,
                    PastExpirationDateSiteMessage,
                    LocalizationConstants.Keyword.OK.Localized(),
                    LocalizationConstants.Keyword.Cancel.Localized());

                if (alertResult == AlertAction.Cancel)
                {
                    return;
                }
            }

            // Disabled before the await, so the date cannot be changed while submission runs.
            expirationDateViewModel.HasAction = false;

            // Quote is mutated in place so that SubmitQuote works on the new status and date.
            // .DateTime drops the offset and keeps the clock time.
            Quote.Status = QuoteStatusDto.AwaitingApproval.ToString();
            Quote.ExpirationDate = expirationDate.Value.DateTime;

            await SubmitQuote();
        }

        async Task QuoteAll()
        {
            // Passes the current quote to QuoteAllViewModel and waits for its result.
            var quoteResult = await navigationService.Navigate<QuoteAllViewModel, QuoteDto, DefaultResult>(Quote);

            // A null result also triggers the reload; only an explicit cancel skips it.
            if (quoteResult?.IsCancel != true)
            {
                IsLoading = true;
                await LoadData();
            }
        }
    }
}
