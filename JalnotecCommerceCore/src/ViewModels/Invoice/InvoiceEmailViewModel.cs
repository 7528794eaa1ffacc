/*
 * Lets the user e-mail a single invoice to a chosen address. Initialize creates three editable
 * cells for the address, the subject and the message, keeps them in fields and lists them in one
 * untitled group. Send reads those same fields, so it only works after Initialize has run. Send
 * checks the address first, then the network, and only then calls the invoice service. A sent
 * invoice closes the screen with a toast, and any other result leaves it open with the entered
 * values.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Invoice
{
    using System;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using Jalnotec.Commerce.Core.ViewModels.Checkout.Validators;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;

    /// <summary>
    /// E-mails one invoice through the store: the address to send to, a subject (the invoice
    /// number unless changed) and an optional message. The toolbar action sends it.
    /// </summary>
    public class InvoiceEmailViewModel : ViewModelBase<API.Models.Invoice>
    {
        /// <summary>
        /// Its EmailInvoice method sends the request and reports success as a bool.
        /// </summary>
        private readonly IInvoiceService invoiceService;
        private API.Models.Invoice invoice;
        private ListViewGroupViewModel sections;
        private DefaultTextCellViewModel emailToViewModel;
        private DefaultTextCellViewModel subjectViewModel;
        private DefaultTextViewCellViewModel messageViewModel;
        private string sendButtonText;
        private MvxAsyncCommand sendCommand;

        protected override string ScreenName => AnalyticsConstants.ScreenNameInvoices;

        public API.Models.Invoice Invoice
        {
            get => this.invoice;
            set
            {
                this.invoice = value;
                this.RaisePropertyChanged(() => this.Invoice);
            }
        }

        public ListViewGroupViewModel Sections
        {
            get => this.sections;
            set
            {
                this.sections = value;
                this.RaisePropertyChanged(() => this.Sections);
            }
        }

        public string SendButtonText
        {
            get => this.sendButtonText;
            set
            {
                this.sendButtonText = value;
                this.RaisePropertyChanged(() => this.SendButtonText);
            }
        }

        /// <summary>
        /// Created on first access and cached, so every binding gets the same command instance.
        /// </summary>
        public MvxAsyncCommand SendCommand =>
            this.sendCommand = this.sendCommand ?? new MvxAsyncCommand(this.Send);

        public InvoiceEmailViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService, ILocalStorageService localStorageService, ISettingsService settingsService, IInvoiceService invoiceService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.invoiceService = invoiceService;
        }

        public override void Prepare(API.Models.Invoice parameter)
        {
            this.Invoice = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Run before the cells are built so that the title and button texts are set first.
            this.ReloadLocalization();

            // The DefaultErrorMessage is awaited before this object is created. If fetching it
            // fails, the field stays null and Send returns without doing anything.
            this.emailToViewModel = new DefaultTextCellViewModel
            {
                TestLabel = "EmailTo",
                Hint = LocalizationConstants.Keyword.EmailTo.Localized(),
                KeyboardType = KeyboardType.Default,
                IsEditable = true,
                Validator = new EmailValidator(),
                DefaultErrorMessage = await this.websiteService.GetSiteMessage(SiteMessageConstants.NameAddressEmailInvalid, SiteMessageConstants.DefaultValueAddressEmailInvalid)
            };

            this.subjectViewModel = new DefaultTextCellViewModel
            {
                TestLabel = "Subject",
                Hint = LocalizationConstants.Keyword.Subject.Localized(),
                KeyboardType = KeyboardType.Default,
                IsEditable = true,
                Value = $"{LocalizationConstants.Keyword.Invoice.Localized()} {this.Invoice?.InvoiceNumber}".Trim()
            };

            this.messageViewModel = new DefaultTextViewCellViewModel
            {
                TestLabel = "Message",
                Hint = LocalizationConstants.Keyword.TypeYourMessageHere.Localized(),
                KeyboardType = KeyboardType.Default,
                IsEditable = true,
                IsMultiline = true
            };

            // The title row is a cell of its own, so the group itself stays untitled.
            this.Sections = new ListViewGroupViewModel
            {
                SectionViewModels = new MvxObservableCollection<CellGroupViewModel>
                {
                    new CellGroupViewModel
                    {
                        // The cells appear in this order: the title row, then the address, the
                        // subject and the message.
                        Cells = new MvxObservableCollection<object>
                        {
                            new CellGroupViewModel { GroupTitle = LocalizationConstants.Keyword.EmailInvoice.Localized() },
                            this.emailToViewModel,
                            this.subjectViewModel,
                            this.messageViewModel
                        }
                    }
                }
            };
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            // Runs again whenever the localization reloads, so all three texts follow the current
            // language.
            this.Title = LocalizationConstants.Keyword.EmailInvoice.Localized();
            this.CancelButtonText = LocalizationConstants.Keyword.Cancel.Localized();
            this.SendButtonText = LocalizationConstants.Keyword.Send.Localized();
        }

        protected override void Cancel()
        {
            this.navigationService.Close(this);
        }

        /// <summary>
        /// An empty or invalid address stops here with its message. The screen closes once the
        /// store has taken the request; otherwise it stays open so the user can try again.
        /// </summary>
        private async Task Send()
        {
            // Guards against Send running before Initialize has built the address cell or before
            // an invoice has been passed in.
            if (this.Invoice == null || this.emailToViewModel == null)
            {
                return;
            }

            // The trimmed value is written back, so the field shows what will be checked and sent,
            // and an address of only spaces becomes empty.
            this.emailToViewModel.Value = this.emailToViewModel.Value?.Trim();
            if (string.IsNullOrEmpty(this.emailToViewModel.Value))
            {
                // Marks the cell as failing its required check, and the same constant is used as
                // the alert's message.
                this.emailToViewModel.ValidateRequiredValue(SiteMessageConstants.EmailToRequired);
                this.platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), SiteMessageConstants.EmailToRequired, LocalizationConstants.Keyword.OK.Localized());
                return;
            }

            // A non-empty address must still pass the cell's validity check, and the alert then
            // shows the cell's own ErrorMessage.
            if (!this.emailToViewModel.IsValid)
            {
                this.platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), this.emailToViewModel.ErrorMessage, LocalizationConstants.Keyword.OK.Localized());
                return;
            }

            // The network is checked only after the input is valid, so address errors are shown
            // first even when offline.
            this.RefreshOnlineStatus();
            if (this.IsOffline)
            {
                this.DisplayOfflinePopup();
                return;
            }

            this.IsLoading = true;
            try
            {
                // The subject and message are sent as they are, untrimmed, and the message may be
                // empty.
                var sent = await this.invoiceService.EmailInvoice(this.Invoice.InvoiceNumber, this.emailToViewModel.Value, this.subjectViewModel.Value, this.messageViewModel.Value);
                if (sent)
                {
                    this.platformService.DisplayToast(LocalizationConstants.Keyword.EmailSentSuccessfully.Localized());
                    // Cleared before awaiting Close so the loading indicator is off while the
                    // screen closes, and the finally block clears it again.
                    this.IsLoading = false;
                    await this.navigationService.Close(this);
                    return;
                }

                // A false result leaves the screen open with its values, so the user can send
                // again.
                this.platformService.DisplayToast(LocalizationConstants.Keyword.EmailSentFailed.Localized());
            }
            catch (Exception exception)
            {
                // Exceptions are tracked and get the same toast as a false result.
                this.trackingService.TrackException(exception);
                this.platformService.DisplayToast(LocalizationConstants.Keyword.EmailSentFailed.Localized());
            }
            finally
            {
                this.IsLoading = false;
            }
        }
    }
}
