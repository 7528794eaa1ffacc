/*
 * Shows the invoice-history filter form and, on Apply, writes the form's values into the
 * InvoiceQueryParameters it was given and returns that same parameter. Prepare must run first so
 * that a parameter always exists. Initialize then builds the cell view models, reads the session's
 * bill-to, resolves the stored customer sequence to a ship-to, copies the query into the cells and
 * builds the sections. The cells hold the working values until Apply reads them back; Clear only
 * resets the cells, and Cancel closes without a result. A navigation-state flag set on Apply tells
 * the list to reload.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Invoice
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
    using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Selection;
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using MvvmCross.ViewModels;

    /// <summary>
    /// Filter for the invoice history: numbers, ship-to, open invoices only and an invoice date
    /// range. The choices stay on this screen until Apply, which writes them into the list's own
    /// query parameters and asks the list to reload; Cancel leaves the list's filter as it was.
    /// </summary>
    public class InvoiceFilterViewModel : ViewModelBase<InvoiceFilterParameter, InvoiceFilterParameter>
    {
        /// <summary>
        /// The customer sequence that means every ship-to.
        /// </summary>
        private const string AllShipTos = "-1";

        /// <summary>
        /// The session service supplies the bill-to and the current ship-to, the address service
        /// looks up ship-tos, and the navigation state carries the reload flag back to the list.
        /// </summary>
        private readonly ISessionService sessionService;
        private readonly IAddressService addressService;
        private readonly INavigationState navigationState;

        /// <summary>
        /// Set in Prepare and never null afterwards. When the caller passes a query, this holds
        /// that same object, so Apply changes the caller's query in place.
        /// </summary>
        private InvoiceFilterParameter parameter;
        /// <summary>
        /// Read once in Initialize and null when there is no session. With no bill-to id,
        /// FindShipTo skips the service lookup.
        /// </summary>
        private BillTo billTo;
        /// <summary>
        /// The working ship-to choice. Null means all ship-tos, and Apply turns it back into a
        /// customer sequence.
        /// </summary>
        private ShipTo selectedShipTo;

        /// <summary>
        /// Made once in CreateViewModels and reused afterwards. LoadValues, Clear, Apply and
        /// ReloadSections all work on these same instances, so they must exist before LoadValues
        /// runs.
        /// </summary>
        private DefaultTextCellViewModel invoiceNumberViewModel;
        private DefaultTextCellViewModel poNumberViewModel;
        private DefaultTextCellViewModel orderNumberViewModel;
        private OptionalAddressViewModel shipToViewModel;
        private DefaultSwitchCellViewModel showOpenOnlyViewModel;
        private DefaultSubtitleCellViewModel fromDateViewModel;
        private DefaultSubtitleCellViewModel toDateViewModel;

        private ListViewGroupViewModel sections;
        /// <summary>
        /// The dates are kept here rather than in the cells because the cells hold only formatted
        /// text; each setter also rewrites the matching cell's text.
        /// </summary>
        private DateTimeOffset? requestFromDate;
        private DateTimeOffset? requestToDate;
        private bool shouldPresentFromDatePickUpOptions;
        private bool shouldPresentToDatePickUpOptions;
        private string applyButtonText;
        private string clearButtonText;
        private MvxCommand applyCommand;
        private MvxCommand clearCommand;

        protected override string ScreenName => AnalyticsConstants.ScreenNameFilterSelection;

        public ListViewGroupViewModel Sections
        {
            get => this.sections;
            set
            {
                this.sections = value;
                this.RaisePropertyChanged(() => this.Sections);
            }
        }

        public DateTimeOffset? RequestFromDate
        {
            get => this.requestFromDate;
            set
            {
                this.requestFromDate = value;
                // A null date shows the localized SelectFromDate prompt in the cell instead of a
                // formatted date.
                UpdateDateCell(this.fromDateViewModel, value, LocalizationConstants.Keyword.SelectFromDate.Localized());
                this.RaisePropertyChanged(() => this.RequestFromDate);
            }
        }

        public DateTimeOffset? RequestToDate
        {
            get => this.requestToDate;
            set
            {
                this.requestToDate = value;
                UpdateDateCell(this.toDateViewModel, value, LocalizationConstants.Keyword.SelectToDate.Localized());
                this.RaisePropertyChanged(() => this.RequestToDate);
            }
        }

        /// <summary>
        /// The view opens a date picker when one of these flags turns true; each tap raises and
        /// lowers the flag at once, so every tap is a fresh change.
        /// </summary>
        public bool ShouldPresentFromDatePickUpOptions
        {
            get => this.shouldPresentFromDatePickUpOptions;
            set
            {
                this.shouldPresentFromDatePickUpOptions = value;
                this.RaisePropertyChanged(() => this.ShouldPresentFromDatePickUpOptions);
            }
        }

        public bool ShouldPresentToDatePickUpOptions
        {
            get => this.shouldPresentToDatePickUpOptions;
            set
            {
                this.shouldPresentToDatePickUpOptions = value;
                this.RaisePropertyChanged(() => this.ShouldPresentToDatePickUpOptions);
            }
        }

        public string ApplyButtonText
        {
            get => this.applyButtonText;
            set
            {
                this.applyButtonText = value;
                this.RaisePropertyChanged(() => this.ApplyButtonText);
            }
        }

        public string ClearButtonText
        {
            get => this.clearButtonText;
            set
            {
                this.clearButtonText = value;
                this.RaisePropertyChanged(() => this.ClearButtonText);
            }
        }

        /// <summary>
        /// Created on first read and cached, so every read returns the same command instance.
        /// </summary>
        public MvxCommand ApplyCommand =>
            this.applyCommand = this.applyCommand ?? new MvxCommand(this.Apply);

        public MvxCommand ClearCommand =>
            this.clearCommand = this.clearCommand ?? new MvxCommand(this.Clear);

        public InvoiceFilterViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService, ILocalStorageService localStorageService, ISettingsService settingsService, ISessionService sessionService, IAddressService addressService, INavigationState navigationState)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.sessionService = sessionService;
            this.addressService = addressService;
            this.navigationState = navigationState;
        }

        public override void Prepare(InvoiceFilterParameter parameter)
        {
            // A null parameter is replaced so that later code needs no null checks. A missing
            // query starts as all ship-tos, because its customer sequence defaults to AllShipTos.
            this.parameter = parameter ?? new InvoiceFilterParameter();
            this.parameter.InvoiceParameters = this.parameter.InvoiceParameters ?? new InvoiceQueryParameters { CustomerSequence = AllShipTos };
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            this.ReloadLocalization();
            // The cells must exist before LoadValues writes into them and before ReloadSections
            // places them into groups.
            this.CreateViewModels();

            // The bill-to must be known before FindShipTo runs, because FindShipTo searches the
            // bill-to's ship-tos. A missing session leaves it null.
            this.billTo = (await this.sessionService.GetCurrentSession())?.BillTo;
            this.selectedShipTo = await this.FindShipTo(this.parameter.InvoiceParameters.CustomerSequence);
            // LoadValues reads selectedShipTo, so it has to run after FindShipTo.
            this.LoadValues(this.parameter.InvoiceParameters);
            this.ReloadSections();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, this.ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, AnalyticsConstants.ScreenNameInvoices));
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            this.Title = LocalizationConstants.Keyword.FilterInvoices.Localized();
            this.CancelButtonText = LocalizationConstants.Keyword.Cancel.Localized();
            this.ApplyButtonText = LocalizationConstants.Keyword.Apply.Localized();
            this.ClearButtonText = LocalizationConstants.Keyword.Clear.Localized();
        }

        /// <summary>
        /// Closes with no result; the list's filter is left untouched.
        /// </summary>
        protected override void Cancel()
        {
            this.navigationService.Close(this);
        }

        private void CreateViewModels()
        {
            this.invoiceNumberViewModel = CreateTextCell(LocalizationConstants.Keyword.InvoiceNumber.Localized());
            this.poNumberViewModel = CreateTextCell(LocalizationConstants.Keyword.PONumber.Localized());
            this.orderNumberViewModel = CreateTextCell(LocalizationConstants.Keyword.OrderNumber.Localized());

            // Tapping the ship-to row runs SelectShipTo, which opens the ship-to picker.
            this.shipToViewModel = new OptionalAddressViewModel
            {
                Hint = LocalizationConstants.Keyword.SelectShipToAddress.Localized(),
                HasAction = true,
                ActionLink = new MvxAsyncCommand(this.SelectShipTo)
            };

            this.showOpenOnlyViewModel = new DefaultSwitchCellViewModel
            {
                Title = LocalizationConstants.Keyword.OpenInvoicesOnly.Localized()
            };

            this.fromDateViewModel = new DefaultSubtitleCellViewModel
            {
                Title = LocalizationConstants.Keyword.From.Localized(),
                HasAction = true,
                ActionLink = new MvxCommand(() =>
                {
                    this.ShouldPresentFromDatePickUpOptions = true;
                    this.ShouldPresentFromDatePickUpOptions = false;
                })
            };

            this.toDateViewModel = new DefaultSubtitleCellViewModel
            {
                Title = LocalizationConstants.Keyword.To.Localized(),
                HasAction = true,
                ActionLink = new MvxCommand(() =>
                {
                    this.ShouldPresentToDatePickUpOptions = true;
                    this.ShouldPresentToDatePickUpOptions = false;
                })
            };
        }

        /// <summary>
        /// The three number fields share this setup and differ only in their hint.
        /// </summary>
        private static DefaultTextCellViewModel CreateTextCell(string hint)
        {
            return new DefaultTextCellViewModel
            {
                Hint = hint,
                KeyboardType = KeyboardType.Default,
                IsEditable = true
            };
        }

        /// <summary>
        /// The query keeps only the customer sequence, so the ship-to is looked up among the
        /// bill-to's ship-tos (the session's own ship-to first). One that cannot be found is shown
        /// by its sequence.
        /// </summary>
        private async Task<ShipTo> FindShipTo(string customerSequence)
        {
            // Null, an empty string and AllShipTos all mean no single ship-to, so the row stays
            // empty.
            if (string.IsNullOrEmpty(customerSequence) || customerSequence == AllShipTos)
            {
                return null;
            }

            // The session's own ship-to is checked first because matching it needs no service
            // call.
            var session = this.sessionService.CurrentSession;
            if (session?.ShipTo != null && session.ShipTo.CustomerSequence == customerSequence)
            {
                return session.ShipTo;
            }

            try
            {
                if (!string.IsNullOrEmpty(this.billTo?.Id))
                {
                    var result = await this.addressService.GetShipTos(this.billTo.Id, null, 1, 100);
                    var shipTo = result?.ShipTos?.FirstOrDefault(o => o.CustomerSequence == customerSequence);
                    if (shipTo != null)
                    {
                        return shipTo;
                    }
                }
            }
            catch (Exception exception)
            {
                // A failed lookup is recorded and then treated like a missing one, so the screen
                // still opens.
                this.trackingService.TrackException(exception);
            }

            // The sequence doubles as the company name so the row has text to show. Apply reads
            // the sequence back, so the stored filter survives unchanged. Example: a sequence
            // "S12" that is not found shows a row titled "S12".
            return new ShipTo { CustomerSequence = customerSequence, CompanyName = customerSequence };
        }

        /// <summary>
        /// A null argument resets every cell: the texts become null, the switch turns off, and both
        /// dates become null so the date cells show their prompts.
        /// </summary>
        private void LoadValues(InvoiceQueryParameters invoiceParameters)
        {
            this.invoiceNumberViewModel.Value = invoiceParameters?.InvoiceNumber;
            this.poNumberViewModel.Value = invoiceParameters?.PoNumber;
            this.orderNumberViewModel.Value = invoiceParameters?.OrderNumber;
            // The ship-to comes from the field and not from the query, so selectedShipTo must be
            // set before this runs.
            this.shipToViewModel.Address = this.selectedShipTo;
            // The title is highlighted only while a single ship-to is chosen.
            this.shipToViewModel.IsTitleHighlighted = this.selectedShipTo != null;
            this.showOpenOnlyViewModel.IsEnabled = invoiceParameters?.ShowOpenOnly ?? false;
            this.RequestFromDate = invoiceParameters?.FromDate;
            this.RequestToDate = invoiceParameters?.ToDate;
        }

        /// <summary>
        /// All groups are untitled; the section titles are header cells, so the view draws them
        /// like the other rows.
        /// </summary>
        private void ReloadSections()
        {
            // A new group object is assigned so that the setter raises a change and the view
            // rebuilds. The cells inside are the same instances that LoadValues fills.
            this.Sections = new ListViewGroupViewModel
            {
                SectionViewModels = new MvxObservableCollection<CellGroupViewModel>
                {
                    new CellGroupViewModel
                    {
                        Cells = new MvxObservableCollection<object> { this.invoiceNumberViewModel, this.poNumberViewModel, this.orderNumberViewModel }
                    },
                    new CellGroupViewModel
                    {
                        Cells = new MvxObservableCollection<object>
                        {
                            new CellGroupViewModel { GroupTitle = LocalizationConstants.Keyword.ShipToAddress.Localized() },
                            this.shipToViewModel
                        }
                    },
                    new CellGroupViewModel
                    {
                        Cells = new MvxObservableCollection<object> { this.showOpenOnlyViewModel }
                    },
                    new CellGroupViewModel
                    {
                        Cells = new MvxObservableCollection<object>
                        {
                            new CellGroupViewModel { GroupTitle = LocalizationConstants.Keyword.DateRange.Localized() },
                            this.fromDateViewModel,
                            this.toDateViewModel
                        }
                    }
                }
            };
        }

        /// <summary>
        /// The picker marks the chosen day as local, so the date is shown in local time.
        /// </summary>
        private static void UpdateDateCell(DefaultSubtitleCellViewModel cell, DateTimeOffset? date, string noDateText)
        {
            // Without a cell there is nothing to update; the calling setter has still stored the
            // date.
            if (cell == null)
            {
                return;
            }

            // LocalDateTime converts the value to device time before formatting, so the cell shows
            // the local calendar day.
            cell.Value = date.HasValue
                ? date.Value.LocalDateTime.ToString(CoreConstants.DateFormatString, CultureInfo.CurrentCulture)
                : noDateText;
        }

        private async Task SelectShipTo()
        {
            var result = await this.navigationService.Navigate<ShipToAddressSelectingViewModel, AddressSelectingParameter, AddressSelectingResult>(
                new AddressSelectingParameter
                {
                    BillTo = this.billTo,
                    ShipTo = this.selectedShipTo
                });

            // A null result, or a selection that is not a ShipTo, keeps the earlier choice. In
            // this class only Clear returns the filter to all ship-tos.
            if (result?.Selection is ShipTo shipTo)
            {
                this.selectedShipTo = shipTo;
                this.shipToViewModel.Address = shipTo;
                this.shipToViewModel.IsTitleHighlighted = true;
            }
        }

        /// <summary>
        /// Empties every choice on this screen; nothing reaches the list until Apply.
        /// </summary>
        private void Clear()
        {
            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventResetFilter, this.ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, AnalyticsConstants.ScreenNameInvoices));

            // This must be nulled before LoadValues, which copies selectedShipTo into the ship-to
            // row.
            this.selectedShipTo = null;
            this.LoadValues(null);
        }

        /// <summary>
        /// A from date after the to date stops here with a message. Otherwise the choices go into
        /// the list's own query parameters (from page 1 again), the list is asked to reload when it
        /// shows, and the same parameter is returned.
        /// </summary>
        private void Apply()
        {
            // Only whole local days are compared, so equal days always pass whatever their times.
            // Example: a from date of 10 May with a to date of 9 May shows the alert and leaves
            // the query untouched, while 9 May for both passes.
            if (this.RequestFromDate.HasValue && this.RequestToDate.HasValue && this.RequestFromDate.Value.LocalDateTime.Date > this.RequestToDate.Value.LocalDateTime.Date)
            {
                this.platformService.DisplayNoResultAlert(
                    LocalizationConstants.Keyword.Error.Localized(),
                    LocalizationConstants.Keyword.FromDateShouldBeLessThanOrEqualToDate.Localized(),
                    LocalizationConstants.Keyword.OK.Localized());
                return;
            }

            var invoiceParameters = this.parameter.InvoiceParameters;
            // Paging starts again at the first page for the new filter.
            invoiceParameters.Page = 1;
            // Blank or whitespace-only text becomes null, so it is not counted as a filter below.
            invoiceParameters.InvoiceNumber = Trimmed(this.invoiceNumberViewModel.Value);
            invoiceParameters.PoNumber = Trimmed(this.poNumberViewModel.Value);
            invoiceParameters.OrderNumber = Trimmed(this.orderNumberViewModel.Value);
            // No ship-to, or a ship-to with an empty sequence, is stored as AllShipTos.
            invoiceParameters.CustomerSequence = string.IsNullOrEmpty(this.selectedShipTo?.CustomerSequence) ? AllShipTos : this.selectedShipTo.CustomerSequence;
            invoiceParameters.ShowOpenOnly = this.showOpenOnlyViewModel.IsEnabled;
            // The time of day is dropped, so the query holds local calendar days.
            invoiceParameters.FromDate = this.RequestFromDate?.LocalDateTime.Date;
            invoiceParameters.ToDate = this.RequestToDate?.LocalDateTime.Date;

            // Counts the active filters for analytics: each non-null text or date counts one, a
            // single ship-to counts one, and the open-only switch counts one. Example: invoice
            // number "A1" with open only, all ship-tos and no dates gives 2.
            var filterCount = new object[] { invoiceParameters.InvoiceNumber, invoiceParameters.PoNumber, invoiceParameters.OrderNumber, invoiceParameters.FromDate, invoiceParameters.ToDate }.Count(o => o != null)
                + (invoiceParameters.CustomerSequence == AllShipTos ? 0 : 1)
                + (invoiceParameters.ShowOpenOnly ? 1 : 0);
            this.trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventFilter, this.ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyFilterCount, filterCount.ToString(CultureInfo.InvariantCulture))
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, AnalyticsConstants.ScreenNameInvoices));

            // The flag is set before closing so that it is already in place when the list shows
            // again.
            this.navigationState.Set(CoreConstants.InvoiceShouldReloadKey, true);
            // Returns the same parameter whose query was just changed.
            this.navigationService.Close(this, this.parameter);
        }

        private static string Trimmed(string value)
        {
            // Example: "  42 " becomes "42", while "   " and null both become null.
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }
    }
}
