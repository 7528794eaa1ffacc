/*
 * Shows one notes field for a single quote line and saves it. Prepare copies the line, the edit
 * flag and the quote id from the navigation parameter. Initialize must then run ReloadLocalization
 * before ReloadDataSource, because the cell copies LineNotesHint when it is built. Save writes the
 * cell text back onto QuoteLine and sends it as a cart-line update or a quote-line patch,
 * depending on the line's status. On success it sets the shared QuoteShouldReloadKey flag in
 * navigation state and closes; on failure it shows a toast and stays open.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Threading.Tasks;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    public class QuoteLineNotesViewModel : ViewModelBase<QuoteLineNotesParameter>
    {
        private readonly IQuoteService quoteService;
        /// <summary>
        /// Shared with other screens; Save sets the reload key here so the caller knows to refresh
        /// the quote.
        /// </summary>
        private readonly INavigationState navigationState;

        private QuoteLine quoteLine;
        private ListViewGroupViewModel sections;
        /// <summary>
        /// Written straight to the field in Prepare without notification. It drives both the hint
        /// and the cell's IsEditable.
        /// </summary>
        private bool isCanEdit;
        /// <summary>
        /// Used only by the non-cart save path, as the quote to patch.
        /// </summary>
        private string quoteId;

        private string title;
        private string lineNotesHint;

        private string doneButtonText;
        private MvxCommand doneCommand;

        private string status;

        /// <summary>
        /// The one cell on this screen. Save reads its Value as the new notes text.
        /// </summary>
        private DefaultTextViewCellViewModel quoteLineNoteValue;

        public QuoteLine QuoteLine
        {
            get { return quoteLine; }
            set
            {
                quoteLine = value;
                RaisePropertyChanged(() => QuoteLine);
            }
        }

        public ListViewGroupViewModel Sections
        {
            get { return sections; }
            set
            {
                sections = value;
                RaisePropertyChanged(() => Sections);
            }
        }

        public bool IsCanEdit
        {
            get { return isCanEdit; }
            set
            {
                isCanEdit = value;
                RaisePropertyChanged(() => IsCanEdit);
            }
        }

        public string Status
        {
            get { return status; }
            set
            {
                status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string LineNotesHint
        {
            get { return lineNotesHint; }
            set
            {
                lineNotesHint = value;
                RaisePropertyChanged(() => LineNotesHint);
            }
        }

        public string DoneButtonText
        {
            get { return doneButtonText; }
            set
            {
                doneButtonText = value;
                RaisePropertyChanged(() => DoneButtonText);
            }
        }

        /// <summary>
        /// Closes without saving. QuoteLine.Notes is left as it was, because the text is copied
        /// back only in Save.
        /// </summary>
        protected override void Cancel()
        {
            this.navigationService.Close(this);
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            this.Title = LocalizationConstants.Keyword.LineNotes.Localized();
            this.CancelButtonText = LocalizationConstants.Keyword.Cancel.Localized();
            this.DoneButtonText = LocalizationConstants.Keyword.Save.Localized();

            // Read-only mode gets no placeholder text. This needs isCanEdit from Prepare, so it
            // must run after Prepare.
            this.LineNotesHint = this.isCanEdit ? LocalizationConstants.Keyword.EnterLineNotes.Localized() : string.Empty;
        }
        public QuoteLineNotesViewModel(
            IWebsiteService websiteService,
            IAppConfigurationService appConfigurationService,
            ITrackingService trackingService,
            IClientService clientService,
            IDeviceService deviceService,
            INetworkService networkService,
            IPlatformService platformService,
            IMvxNavigationService navigationService,
            ILocatorService locatorService,
            INavigationState navigationState,
            ICartLineService cartLineService,
            ILocalStorageService localStorageService,
            ISettingsService settingsService,
            ISessionService sessionService,
            IQuoteService quoteService,
            IJobQuoteService jobQuoteService) : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            // The remaining services go to the base class.
            this.navigationState = navigationState;
            this.quoteService = quoteService;
        }

        /// <summary>
        /// Expects a non-null parameter carrying a QuoteLine; ReloadDataSource and Save both
        /// dereference QuoteLine.
        /// </summary>
        public override void Prepare(QuoteLineNotesParameter parameter)
        {
            this.QuoteLine = parameter.QuoteLine;
            this.isCanEdit = parameter.IsCanEdit;
            this.quoteId = parameter.QuoteId;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // Order matters: the hint must be localized before the cell copies it.
            this.ReloadLocalization();
            this.ReloadDataSource();
        }

        /// <summary>
        /// Builds one section holding one text cell, capped at 300 characters and seeded from
        /// QuoteLine.Notes. Calling it again replaces the cell and discards any unsaved text.
        /// </summary>
        private void ReloadDataSource()
        {
            this.quoteLineNoteValue = new DefaultTextViewCellViewModel
            {
                CharactersLimit = 300,
                KeyboardType = KeyboardType.Default,
                Hint = this.LineNotesHint,
                Value = this.QuoteLine.Notes,
                IsEditable = this.isCanEdit,
                IsBorderHidden = true
            };

            var groupCellsList = new MvxObservableCollection<object>
            {
                this.quoteLineNoteValue
            };

            this.Sections = new ListViewGroupViewModel
            {
                SectionViewModels = new MvxObservableCollection<CellGroupViewModel>
                {
                    new CellGroupViewModel
                    {
                        Cells = groupCellsList
                    }
                }
            };
        }

        public MvxCommand DoneCommand
        {
            get
            {
                // Created on first access and then reused, so bindings always see the same command
                // instance.
                this.doneCommand = this.doneCommand ?? new MvxCommand(this.Save);
                return this.doneCommand;
            }
        }

        /// <summary>
        /// Shows the loading indicator and removes it at the end on every path. On success the
        /// close is awaited first, so the indicator is removed after the screen has gone.
        /// </summary>
        private async void Save()
        {
            // Copied back before either service call, so both paths send the edited notes.
            this.QuoteLine.Notes = this.quoteLineNoteValue?.Value;

            this.platformService.DisplayLoadingIndicator();

            // A case-sensitive match against the Cart status name selects the cart service. For
            // example, status "Cart" updates the cart line, while any other status patches the
            // line on the quote identified by quoteId.
            if (QuoteStatus.Cart.ToString().Equals(this.QuoteLine.Status))
            {
                var updateResult = await this.cartLineService.UpdateCartLine(this.QuoteLine);
                // A null result counts as failure. The screen stays open with the user's text so
                // Save can be tried again.
                if (updateResult == null)
                {
                    this.platformService.DisplayToast(LocalizationConstants.Keyword.Failed.Localized(), 3);
                }
                else
                {
                    this.platformService.DisplayToast(LocalizationConstants.Keyword.LineNotesUpdated.Localized(), 3);
                    // Set before closing so the previous screen can read it when it reappears.
                    this.navigationState.Set(CoreConstants.QuoteShouldReloadKey, true);
                    await this.navigationService.Close(this);
                }
            }
            else
            {
                var updateResult = await this.quoteService.PatchQuoteLine(this.quoteId, this.QuoteLine);
                if (updateResult == null)
                {
                    this.platformService.DisplayToast(LocalizationConstants.Keyword.Failed.Localized(), 3);
                }
                else
                {
                    this.platformService.DisplayToast(LocalizationConstants.Keyword.LineNotesUpdated.Localized(), 3);
                    this.navigationState.Set(CoreConstants.QuoteShouldReloadKey, true);
                    await this.navigationService.Close(this);
                }
            }

            this.platformService.RemoveLoadingIndicator();
        }
    }
}
