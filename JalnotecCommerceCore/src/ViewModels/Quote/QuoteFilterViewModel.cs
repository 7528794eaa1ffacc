/*
 * Prepare makes sure the incoming parameter and its QuoteParameters exist. Initialize reads the
 * session and the quote settings to learn whether the user is a sales person and whether job
 * quotes are on. It then builds the cells, loads them from QuoteParameters and arranges them into
 * groups. While the screen is open, the date properties rewrite their cells, the picker handler
 * swaps in display text, and three selection screens fill the customer, user and sales rep cells.
 * Save checks both date ranges, writes every choice into the very QuoteParameters object it
 * received, records how many filters are set and closes with the same parameter. Clear reruns the
 * loading step with nothing, which empties every cell.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Selection;
using Jalnotec.Commerce.Core.ViewModels.Selection;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    /// <summary>
    /// Filter for the quote list. The choices are kept on this screen and written into the quote
    /// list's own QuoteParameters only on Save, so Cancel leaves the list's filter as it was. A
    /// sales representative can also filter by customer, user and sales rep.
    /// </summary>
    public class QuoteFilterViewModel : ViewModelBase<QuoteFilterParameter, QuoteFilterParameter>
    {
        /// <summary>
        /// Read once in Initialize, to learn whether the user is a sales person.
        /// </summary>
        private readonly ISessionService sessionService;

        /// <summary>
        /// This is the list's own parameter object. Save changes its QuoteParameters in place and
        /// returns it, so the caller sees the new filter on that same instance.
        /// </summary>
        private QuoteFilterParameter parameter;
        /// <summary>
        /// Decides whether the customer, user and sales rep group is shown, and whether Save keeps
        /// their ids or writes null.
        /// </summary>
        private bool isSalesPerson;
        /// <summary>
        /// Decides whether the type picker is shown, and whether Save writes Types.
        /// </summary>
        private bool jobQuoteEnabled;

        private DefaultTextCellViewModel quoteNumberViewModel;
        private OptionalCatalogTypeViewModel customerViewModel;
        private OptionalCatalogTypeViewModel userViewModel;
        private OptionalCatalogTypeViewModel salesRepViewModel;
        private DefaultPickerTextCellViewModel statusViewModel;
        private DefaultPickerTextCellViewModel typeViewModel;
        private DefaultSubtitleCellViewModel requestFromDateViewModel;
        private DefaultSubtitleCellViewModel requestToDateViewModel;
        private DefaultSubtitleCellViewModel expireFromDateViewModel;
        private DefaultSubtitleCellViewModel expireToDateViewModel;

        private ListViewGroupViewModel sections;
        /// <summary>
        /// A null value means the range has no bound on that side, and Save then writes null for
        /// it.
        /// </summary>
        private DateTimeOffset? requestFromDate;
        private DateTimeOffset? requestToDate;
        private DateTimeOffset? expireFromDate;
        private DateTimeOffset? expireToDate;
        private bool shouldPresentFromDatePickUpOptions;
        private bool shouldPresentToDatePickUpOptions;
        private bool shouldPresentExpireFromDatePickUpOptions;
        private bool shouldPresentExpireToDatePickUpOptions;
        private string saveButtonText;
        private string clearButtonText;
        private MvxCommand saveCommand;
        private MvxCommand clearCommand;

        protected override string ScreenName => AnalyticsConstants.ScreenNameFilterSelection;

        public ListViewGroupViewModel Sections
        {
            get => sections;
            set
            {
                sections = value;
                RaisePropertyChanged(() => Sections);
            }
        }

        public DateTimeOffset? RequestFromDate
        {
            get => requestFromDate;
            set
            {
                requestFromDate = value;
                // The cell text is updated before the change is raised. UpdateDateCell skips a
                // null cell, so setting a date before CreateViewModels has run is harmless.
                UpdateDateCell(requestFromDateViewModel, value);
                RaisePropertyChanged(() => RequestFromDate);
            }
        }

        public DateTimeOffset? RequestToDate
        {
            get => requestToDate;
            set
            {
                requestToDate = value;
                UpdateDateCell(requestToDateViewModel, value);
                RaisePropertyChanged(() => RequestToDate);
            }
        }

        public DateTimeOffset? ExpireFromDate
        {
            get => expireFromDate;
            set
            {
                expireFromDate = value;
                UpdateDateCell(expireFromDateViewModel, value);
                RaisePropertyChanged(() => ExpireFromDate);
            }
        }

        public DateTimeOffset? ExpireToDate
        {
            get => expireToDate;
            set
            {
                expireToDate = value;
                UpdateDateCell(expireToDateViewModel, value);
                RaisePropertyChanged(() => ExpireToDate);
            }
        }

        /// <summary>
        /// The view opens a date picker when one of these flags turns true; each tap raises and
        /// lowers the flag at once, so every tap is a fresh change.
        /// </summary>
        public bool ShouldPresentFromDatePickUpOptions
        {
            get => shouldPresentFromDatePickUpOptions;
            set
            {
                shouldPresentFromDatePickUpOptions = value;
                RaisePropertyChanged(() => ShouldPresentFromDatePickUpOptions);
            }
        }

        public bool ShouldPresentToDatePickUpOptions
        {
            get => shouldPresentToDatePickUpOptions;
            set
            {
                shouldPresentToDatePickUpOptions = value;
                RaisePropertyChanged(() => ShouldPresentToDatePickUpOptions);
            }
        }

        public bool ShouldPresentExpireFromDatePickUpOptions
        {
            get => shouldPresentExpireFromDatePickUpOptions;
            set
            {
                shouldPresentExpireFromDatePickUpOptions = value;
                RaisePropertyChanged(() => ShouldPresentExpireFromDatePickUpOptions);
            }
        }

        public bool ShouldPresentExpireToDatePickUpOptions
        {
            get => shouldPresentExpireToDatePickUpOptions;
            set
            {
                shouldPresentExpireToDatePickUpOptions = value;
                RaisePropertyChanged(() => ShouldPresentExpireToDatePickUpOptions);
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

        public string ClearButtonText
        {
            get => clearButtonText;
            set
            {
                clearButtonText = value;
                RaisePropertyChanged(() => ClearButtonText);
            }
        }

        /// <summary>
        /// Both commands are created on first read and reused after that, so bindings keep the same
        /// instances.
        /// </summary>
        public MvxCommand SaveCommand => saveCommand = saveCommand ?? new MvxCommand(Save);

        public MvxCommand ClearCommand => clearCommand = clearCommand ?? new MvxCommand(Clear);

        public QuoteFilterViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService,
            ITrackingService trackingService, IClientService clientService, IDeviceService deviceService,
            INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService,
            ICartLineService cartLineService, ILocalStorageService localStorageService, ISettingsService settingsService,
            ISessionService sessionService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService,
                platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.sessionService = sessionService;
        }

        public override void Prepare(QuoteFilterParameter parameter)
        {
            // A null parameter is replaced here, so Save always has a QuoteParameters object to
            // write into.
            this.parameter = parameter ?? new QuoteFilterParameter();
            // A missing QuoteParameters is filled in as well, so LoadValues and Save can read it
            // without null checks.
            this.parameter.QuoteParameters = this.parameter.QuoteParameters ?? new API.Models.Parameters.QuoteQueryParameters();
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // With no session the user counts as not a sales person, so the customer, user and
            // sales rep group stays hidden.
            var session = await sessionService.GetCurrentSession();
            isSalesPerson = session != null && session.IsSalesPerson;

            var quoteSettings = await websiteService.GetQuoteSettingAsync();
            // With no settings, job quotes count as off and the type picker is left out.
            jobQuoteEnabled = quoteSettings != null && quoteSettings.JobQuoteEnabled;

            ReloadLocalization();
            // The order matters: LoadValues writes into the cells CreateViewModels makes, and
            // ReloadSections places those filled cells.
            CreateViewModels();
            LoadValues(parameter.QuoteParameters);
            ReloadSections();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // The view event is recorded every time the screen appears, with the quote list as the
            // reference type.
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventViewScreen, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, AnalyticsConstants.ScreenNameQuotes));
        }

        protected override void ReloadLocalization()
        {
            base.ReloadLocalization();

            Title = LocalizationConstants.Keyword.Filter.Localized();
            CancelButtonText = LocalizationConstants.Keyword.Cancel.Localized();
            SaveButtonText = LocalizationConstants.Keyword.Save.Localized();
            ClearButtonText = LocalizationConstants.Keyword.Clear.Localized();
        }

        /// <summary>
        /// Closes with no result; the list's filter is left untouched.
        /// </summary>
        protected override void Cancel()
        {
            navigationService.Close(this);
        }

        private void CreateViewModels()
        {
            // This editable text cell holds the quote number, which Save trims before storing.
            quoteNumberViewModel = new DefaultTextCellViewModel
            {
                Hint = LocalizationConstants.Keyword.QuoteSign.Localized(),
                KeyboardType = KeyboardType.Default,
                IsEditable = true
            };

            // Tapping the customer cell runs SelectCustomer; the user and sales rep cells below
            // follow the same pattern.
            customerViewModel = new OptionalCatalogTypeViewModel
            {
                Hint = LocalizationConstants.Keyword.SelectCustomer.Localized(),
                HasAction = true,
                ActionLink = new MvxAsyncCommand(SelectCustomer)
            };

            userViewModel = new OptionalCatalogTypeViewModel
            {
                Hint = LocalizationConstants.Keyword.SelectUser.Localized(),
                HasAction = true,
                ActionLink = new MvxAsyncCommand(SelectUser)
            };

            salesRepViewModel = new OptionalCatalogTypeViewModel
            {
                Hint = LocalizationConstants.Keyword.SelectSalesRep.Localized(),
                HasAction = true,
                ActionLink = new MvxAsyncCommand(SelectSalesRep)
            };

            // Statuses are sent by name; the text shown splits the name into words, so
            // AwaitingApproval reads "Awaiting Approval".
            var statuses = new List<string>
            {
                QuoteStatus.Submitted.ToString(),
                QuoteStatus.Requested.ToString(),
                QuoteStatus.Draft.ToString(),
                QuoteStatus.Pending.ToString(),
                QuoteStatus.Approved.ToString(),
                QuoteStatus.AwaitingApproval.ToString(),
                QuoteStatus.Proposed.ToString(),
                QuoteStatus.Declined.ToString()
            };
            statusViewModel = new DefaultPickerTextCellViewModel
            {
                Hint = LocalizationConstants.Keyword.Status.Localized(),
                HasAction = true,
                AvailableValues = new MvxObservableCollection<object>(statuses.Cast<object>()),
                AvailableValueDescriptions = new MvxObservableCollection<string>(statuses.Select(o => Regex.Replace(o, "(\\B[A-Z])", " $1").Localized()))
            };
            // Without this handler, a picked value would not replace the cell text with its
            // description.
            statusViewModel.OnValueSelected += PickerValueSelected;

            typeViewModel = new DefaultPickerTextCellViewModel
            {
                Hint = LocalizationConstants.Keyword.QuoteType.Localized(),
                HasAction = true,
                AvailableValues = new MvxObservableCollection<object> { "Quote", "Job" },
                AvailableValueDescriptions = new MvxObservableCollection<string>
                {
                    LocalizationConstants.Keyword.SalesQuote.Localized(),
                    LocalizationConstants.Keyword.JobQuote.Localized()
                }
            };
            typeViewModel.OnValueSelected += PickerValueSelected;

            // Each date cell gets a pair of actions: one raises its flag and the other lowers it.
            requestFromDateViewModel = CreateDateCell(LocalizationConstants.Keyword.RequestedFrom.Localized(), () => ShouldPresentFromDatePickUpOptions = true, () => ShouldPresentFromDatePickUpOptions = false);
            requestToDateViewModel = CreateDateCell(LocalizationConstants.Keyword.RequestedTo.Localized(), () => ShouldPresentToDatePickUpOptions = true, () => ShouldPresentToDatePickUpOptions = false);
            expireFromDateViewModel = CreateDateCell(LocalizationConstants.Keyword.ExpireFrom.Localized(), () => ShouldPresentExpireFromDatePickUpOptions = true, () => ShouldPresentExpireFromDatePickUpOptions = false);
            expireToDateViewModel = CreateDateCell(LocalizationConstants.Keyword.ExpireTo.Localized(), () => ShouldPresentExpireToDatePickUpOptions = true, () => ShouldPresentExpireToDatePickUpOptions = false);
        }

        private static DefaultSubtitleCellViewModel CreateDateCell(string title, Action raise, Action lower)
        {
            return new DefaultSubtitleCellViewModel
            {
                Title = title,
                Value = LocalizationConstants.Keyword.SelectDate.Localized(),
                HasAction = true,
                ActionLink = new MvxCommand(() =>
                {
                    // Raise runs before lower, so the view first sees the flag turn true and the
                    // flag then ends false, ready for the next tap.
                    raise();
                    lower();
                })
            };
        }

        /// <summary>
        /// Customer, user and sales rep show only their ids here, as the query keeps nothing else.
        /// </summary>
        private void LoadValues(API.Models.Parameters.QuoteQueryParameters quoteParameters)
        {
            // When Clear passes null, every ?. below gives null, so each cell and date is reset.
            quoteNumberViewModel.Value = quoteParameters?.QuoteNumber;
            // ToItem uses the stored id as both Id and Name, so the cell shows the id.
            customerViewModel.Item = ToItem(quoteParameters?.CustomerId);
            userViewModel.Item = ToItem(quoteParameters?.UserId);
            salesRepViewModel.Item = ToItem(quoteParameters?.SalesRepNumber);
            // Only the first stored status is shown, and Save writes back at most one status.
            SelectPickerValue(statusViewModel, quoteParameters?.Statuses?.FirstOrDefault(), LocalizationConstants.Keyword.SelectStatus.Localized());
            SelectPickerValue(typeViewModel, quoteParameters?.Types?.FirstOrDefault(), LocalizationConstants.Keyword.SelectQuoteType.Localized());
            // These go through the properties rather than the fields, so the date cells get new
            // text as well.
            RequestFromDate = quoteParameters?.FromDate;
            RequestToDate = quoteParameters?.ToDate;
            ExpireFromDate = quoteParameters?.ExpireFromDate;
            ExpireToDate = quoteParameters?.ExpireToDate;
        }

        private static CatalogTypeDto ToItem(string id)
        {
            // A null or empty id gives no item at all, rather than an item with an empty id.
            return string.IsNullOrEmpty(id) ? null : new CatalogTypeDto { Id = id, Name = id };
        }

        /// <summary>
        /// All groups are untitled; the section titles are header cells, so the view draws them
        /// like the other rows.
        /// </summary>
        private void ReloadSections()
        {
            // The quote number group always comes first.
            var newSections = new MvxObservableCollection<CellGroupViewModel>
            {
                new CellGroupViewModel
                {
                    Cells = new MvxObservableCollection<object> { quoteNumberViewModel }
                }
            };

            // The customer, user and sales rep group is added only for a sales person; Save also
            // writes null for those ids when the user is not one.
            if (isSalesPerson)
            {
                newSections.Add(new CellGroupViewModel
                {
                    Cells = new MvxObservableCollection<object> { customerViewModel, userViewModel, salesRepViewModel }
                });
            }

            var pickerCells = new MvxObservableCollection<object> { statusViewModel };
            // The type picker is added only when job quotes are on, so the status picker may be
            // alone in its group.
            if (jobQuoteEnabled)
            {
                pickerCells.Add(typeViewModel);
            }

            newSections.Add(new CellGroupViewModel { Cells = pickerCells });

            newSections.Add(new CellGroupViewModel
            {
                Cells = new MvxObservableCollection<object>
                {
                    new CellGroupViewModel { GroupTitle = LocalizationConstants.Keyword.RequestedDateRange.Localized().ToUpper(CultureInfo.CurrentCulture) },
                    requestFromDateViewModel,
                    requestToDateViewModel
                }
            });

            newSections.Add(new CellGroupViewModel
            {
                Cells = new MvxObservableCollection<object>
                {
                    new CellGroupViewModel { GroupTitle = LocalizationConstants.Keyword.ExpiresDateRange.Localized().ToUpper(CultureInfo.CurrentCulture) },
                    expireFromDateViewModel,
                    expireToDateViewModel
                }
            });

            // A new Sections object replaces the old one, so the view receives a single change.
            Sections = new ListViewGroupViewModel { SectionViewModels = newSections };
        }

        private static void UpdateDateCell(DefaultSubtitleCellViewModel cell, DateTimeOffset? date)
        {
            if (cell == null)
            {
                return;
            }

            // The picker marks the chosen day as UTC, so the date is shown as stored, not shifted
            // to local time.
            cell.Value = date.HasValue
                ? date.Value.ToString(CoreConstants.DateFormatString, CultureInfo.CurrentCulture)
                : LocalizationConstants.Keyword.SelectDate.Localized();
        }

        private static void SelectPickerValue(DefaultPickerTextCellViewModel cell, string value, string noValueText)
        {
            // A null value, or one that is not in the list, gives -1; the selection is then
            // cleared and the placeholder text is shown.
            var index = value == null ? -1 : cell.AvailableValues.IndexOf(value);
            if (index >= 0)
            {
                // The value is taken from the list itself, so the selection is the list's own
                // entry.
                cell.SelectedValue = cell.AvailableValues[index];
            }
            else
            {
                cell.SelectedValue = null;
                cell.Value = noValueText;
            }
        }

        private void PickerValueSelected(object sender, object value)
        {
            // Only picker cells with a non-null value are handled; a null pick leaves the text
            // unchanged.
            if (sender is DefaultPickerTextCellViewModel cell && value != null)
            {
                var index = cell.AvailableValues.IndexOf(value);
                // The value is matched to the description at the same index. For example, "Job" is
                // at index 1 and shows the localized JobQuote text. A value not in the list shows
                // its ToString.
                cell.Value = index >= 0 ? cell.AvailableValueDescriptions[index] : value.ToString();
            }
        }

        private async Task SelectCustomer()
        {
            // A null result, or a selection that is not a BillTo, leaves the customer cell as it
            // was.
            var result = await navigationService.Navigate<BillToAddressSelectingViewModel, AddressSelectingParameter, AddressSelectingResult>(new AddressSelectingParameter());

            if (result?.Selection is BillTo billTo)
            {
                // Id holds the customer number, which Save sends as CustomerId. Name falls back to
                // that number when the customer name is empty.
                customerViewModel.Item = new CatalogTypeDto
                {
                    Id = billTo.CustomerNumber,
                    Name = string.IsNullOrEmpty(billTo.CustomerName) ? billTo.CustomerNumber : billTo.CustomerName,
                    Description = billTo.CustomerNumber
                };
            }
        }

        private async Task SelectUser()
        {
            // The current item is passed along, and RemoveMyself is set to true; the sales rep
            // picker does not set it.
            var result = await navigationService.Navigate<UserSelectingViewModel, CatalogTypeSelectingParameter, CatalogTypeSelectingResult>(
                new CatalogTypeSelectingParameter
                {
                    CurrentItem = userViewModel.Item,
                    RemoveMyself = true
                });

            // A null result or a null selection keeps the user who was already chosen.
            if (result?.SelectionItem != null)
            {
                userViewModel.Item = result.SelectionItem;
            }
        }

        private async Task SelectSalesRep()
        {
            var result = await navigationService.Navigate<SalesRepSelectingViewModel, CatalogTypeSelectingParameter, CatalogTypeSelectingResult>(
                new CatalogTypeSelectingParameter
                {
                    CurrentItem = salesRepViewModel.Item
                });

            if (result?.SelectionItem != null)
            {
                salesRepViewModel.Item = result.SelectionItem;
            }
        }

        /// <summary>
        /// Empties every choice on this screen; nothing reaches the list until Save.
        /// </summary>
        private void Clear()
        {
            // The reset is recorded before the cells are emptied.
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventResetFilter, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, AnalyticsConstants.ScreenNameQuotes));

            // Only this screen's cells and dates are reset; parameter is not touched until Save.
            LoadValues(null);
        }

        /// <summary>
        /// A from date after its to date stops the save with a message. Otherwise the choices are
        /// written into the list's QuoteParameters and that same parameter is returned.
        /// </summary>
        private void Save()
        {
            // Only the .Date parts are compared, so a from time later than the to time on the same
            // day still passes. A from day after the to day is blocked. Each check applies only
            // when both ends of its range are set.
            if ((RequestFromDate.HasValue && RequestToDate.HasValue && RequestFromDate.Value.Date > RequestToDate.Value.Date)
                || (ExpireFromDate.HasValue && ExpireToDate.HasValue && ExpireFromDate.Value.Date > ExpireToDate.Value.Date))
            {
                platformService.DisplayNoResultAlert(
                    LocalizationConstants.Keyword.Error.Localized(),
                    LocalizationConstants.Keyword.FromDateShouldBeLessThanOrEqualToDate.Localized(),
                    LocalizationConstants.Keyword.OK.Localized());
                return;
            }

            // This writes into the same object the list holds, not a copy.
            var quoteParameters = parameter.QuoteParameters;
            // Whitespace-only text becomes null; any other text is stored trimmed.
            quoteParameters.QuoteNumber = string.IsNullOrWhiteSpace(quoteNumberViewModel.Value) ? null : quoteNumberViewModel.Value.Trim();
            // For a user who is not a sales person, these ids are cleared to null even if they
            // were stored before.
            quoteParameters.CustomerId = isSalesPerson ? customerViewModel.Item?.Id : null;
            quoteParameters.UserId = isSalesPerson ? userViewModel.Item?.Id : null;
            quoteParameters.SalesRepNumber = isSalesPerson ? salesRepViewModel.Item?.Id : null;
            // A null or non-string SelectedValue fails the pattern, so Statuses becomes null.
            quoteParameters.Statuses = statusViewModel.SelectedValue is string status ? new List<string> { status } : null;
            // Types is written only when job quotes are on; otherwise it is cleared to null.
            quoteParameters.Types = jobQuoteEnabled && typeViewModel.SelectedValue is string type ? new List<string> { type } : null;
            quoteParameters.FromDate = RequestFromDate;
            quoteParameters.ToDate = RequestToDate;
            quoteParameters.ExpireFromDate = ExpireFromDate;
            quoteParameters.ExpireToDate = ExpireToDate;

            // This counts the fields that are not null. A null DateTimeOffset? boxes to null, so
            // an unset date is not counted. For example, a quote number plus a from date gives 2.
            var filterCount = new object[]
            {
                quoteParameters.QuoteNumber, quoteParameters.CustomerId, quoteParameters.UserId, quoteParameters.SalesRepNumber,
                quoteParameters.Statuses, quoteParameters.Types, quoteParameters.FromDate, quoteParameters.ToDate,
                quoteParameters.ExpireFromDate, quoteParameters.ExpireToDate
            }.Count(o => o != null);
            trackingService.TrackEvent(new AnalyticsEvent(AnalyticsConstants.EventFilter, ScreenName)
                .WithProperty(AnalyticsConstants.EventPropertyFilterCount, filterCount.ToString(CultureInfo.InvariantCulture))
                .WithProperty(AnalyticsConstants.EventPropertyReferenceType, AnalyticsConstants.ScreenNameQuotes));

            // The caller gets back the same parameter, now holding the updated QuoteParameters.
            navigationService.Close(this, parameter);
        }
    }
}
