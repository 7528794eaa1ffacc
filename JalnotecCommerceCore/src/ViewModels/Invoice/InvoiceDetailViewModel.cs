/*
 * Shows a single invoice fetched by its number. Prepare stores the invoice passed in, and
 * Initialize sets up the error view, whose retry command reruns LoadInvoice, before loading for
 * the first time. LoadInvoice replaces Invoice with the fetched detail, refreshes the title and
 * rebuilds Sections as three groups. The Invoice field is shared by the title, the website path,
 * the analytics event and the e-mail screen, so each of these sees the list-row invoice until the
 * fetch has succeeded.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Invoice
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Extensions;
    using Jalnotec.Commerce.Core.Helpers;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using Jalnotec.Commerce.Utils;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;

    /// <summary>
    /// One invoice: its information, the totals and one row per invoiced line. The overflow menu
    /// opens the invoice on the website or e-mails it.
    /// </summary>
    public class InvoiceDetailViewModel : ViewModelBase<API.Models.Invoice>
    {
        private readonly IInvoiceService invoiceService;
        private API.Models.Invoice invoice;
        private ListViewGroupViewModel sections;

        protected override string ScreenName => AnalyticsConstants.ScreenNameInvoices;

        /// <summary>
        /// With no invoice number there is no path; otherwise the number is escaped into the query
        /// string, so "INV 1/2" becomes "INV%201%2F2".
        /// </summary>
        protected override string WebsitePath =>
            string.IsNullOrEmpty(this.Invoice?.InvoiceNumber) ? null : "redirectto/InvoiceDetailPage?invoiceNumber=" + Uri.EscapeDataString(this.Invoice.InvoiceNumber);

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

        public InvoiceDetailViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService, ILocalStorageService localStorageService, ISettingsService settingsService, IInvoiceService invoiceService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.invoiceService = invoiceService;
        }

        /// <summary>
        /// Only the invoice number of the list row is used; LoadInvoice fetches the invoice with
        /// its lines.
        /// </summary>
        public override void Prepare(API.Models.Invoice parameter)
        {
            this.Invoice = parameter;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // Set here so the screen shows as loading from the start; LoadInvoice sets it again on
            // every retry.
            this.IsLoading = true;
            this.HasOverflowMenu = true;
            this.ErrorLoadingViewModel = new ErrorLoadingViewModel
            {
                RetryCommand = new MvxAsyncCommand(this.LoadInvoice),
                DataLoadingFailMessage = LocalizationConstants.Keyword.ErrorLoadingPage.Localized()
            };

            this.ReloadLocalization();
            await this.LoadInvoice();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            // Runs each time the view appears, and the reference id is null while no invoice is
            // known.
            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, this.ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceId, this.Invoice?.InvoiceNumber));
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            // The title is the invoice number once one is known.
            this.Title = string.IsNullOrEmpty(this.Invoice?.InvoiceNumber)
                ? LocalizationConstants.Keyword.Invoice.Localized()
                : $"{LocalizationConstants.Keyword.Invoice.Localized()} {this.Invoice.InvoiceNumber}";
        }

        protected override void Cancel()
        {
            this.navigationService.Close(this);
        }

        /// <summary>
        /// The base menu's items are replaced rather than added to, so the menu holds exactly these
        /// two entries.
        /// </summary>
        protected override IToolMenu GetOverflowToolMenu()
        {
            var overflowMenu = base.GetOverflowToolMenu();
            overflowMenu.Items = new List<IToolMenuItem>
            {
                new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.ViewOnWebsite.Localized(),
                    Action = this.ViewOnWebsite
                },
                new ToolMenuItem
                {
                    Title = LocalizationConstants.Keyword.EmailInvoice.Localized(),
                    Action = this.EmailInvoice
                }
            };

            return overflowMenu;
        }

        /// <summary>
        /// Sections in order: the information (untitled), the summary, then the lines under a
        /// "PRODUCTS (n ITEMS)" title. A failed fetch keeps what is shown and raises the error view.
        /// </summary>
        private async Task LoadInvoice()
        {
            // Cleared before each attempt because the retry command calls this method again after
            // a failure.
            this.DoesDataLoadingFailed = false;
            this.RefreshOnlineStatus();
            try
            {
                Profiler.Start("InvoiceDetailViewModel -> LoadInvoice");
                this.IsLoading = true;

                // Looks the invoice up by the number from Prepare, or by the last fetched detail
                // on a retry.
                var detail = await this.invoiceService.GetInvoice(this.Invoice?.InvoiceNumber);
                if (detail == null)
                {
                    // IsOffline was refreshed just above, so the offline message matches the state
                    // at this attempt.
                    this.ShowOfflineMessage = this.IsOffline;
                    this.DoesDataLoadingFailed = true;
                    return;
                }

                // Assigned before ReloadLocalization so that the title picks up the fetched
                // invoice number.
                this.Invoice = detail;
                this.ReloadLocalization();

                // A null line list counts as empty, giving a products group with a count of 0.
                // Lines are sorted by LineNumber, and each product number depends on the app's
                // product-code setting.
                var lines = (detail.InvoiceLines ?? new List<API.Models.InvoiceLine>())
                    .OrderBy(o => o.LineNumber)
                    .Select(o => new InvoiceLinesViewModel
                    {
                        InvoiceLine = o,
                        ProductNumber = o.GetProductNumber(this.appConfigurationService.CustomUseProductCodeForProductNumber)
                    })
                    .ToList();

                // Assigning a new ListViewGroupViewModel raises one change notification for the
                // whole list, not one per group.
                this.Sections = new ListViewGroupViewModel
                {
                    SectionViewModels = new MvxObservableCollection<CellGroupViewModel>
                    {
                        new CellGroupViewModel
                        {
                            Cells = new MvxObservableCollection<object> { new InvoiceInformationViewModel { Invoice = detail } }
                        },
                        new CellGroupViewModel
                        {
                            GroupTitle = LocalizationConstants.Keyword.OrderSummary.Localized().ToUpper(CultureInfo.CurrentCulture),
                            Cells = new MvxObservableCollection<object> { new InvoiceSummaryViewModel { Invoice = detail } }
                        },
                        new CellGroupViewModel
                        {
                            GroupTitle = string.Format(LocalizationConstants.Keyword.ProductItems.Localized(), lines.Count).ToUpper(CultureInfo.CurrentCulture),
                            Cells = new MvxObservableCollection<object>(lines)
                        }
                    }
                };
            }
            catch (Exception exception)
            {
                this.trackingService.TrackException(exception);
                // A thrown exception is tracked and shown as a popup, and DoesDataLoadingFailed
                // keeps the false value set at the start.
                this.DisplayDataErrorPopup();
            }
            finally
            {
                // Runs on every exit, including the early return for a null detail, so the loading
                // state never stays on.
                this.IsLoading = false;
                Profiler.Stop("InvoiceDetailViewModel -> LoadInvoice");
            }
        }

        private void EmailInvoice()
        {
            // Without an invoice there is nothing to e-mail, so the menu action does nothing.
            if (this.Invoice == null)
            {
                return;
            }

            // Passes the current Invoice, which is the fetched detail once loading has succeeded.
            this.navigationService.Navigate<InvoiceEmailViewModel, API.Models.Invoice>(this.Invoice);
        }
    }
}
