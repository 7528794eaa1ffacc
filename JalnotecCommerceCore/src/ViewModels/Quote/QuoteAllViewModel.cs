/*
 * Prepare stores the incoming quote, and Initialize then builds two rows. One is a header whose
 * text is a site message; the other is a discount row filled with the quote's calculation methods.
 * The discount row is state shared by SelectCalculationMethod, Clear and CalculateQuote, and all
 * three do nothing until Initialize has created it. CalculateQuote checks the percent and the
 * network, then sends the quote id, method value and percent to the quote service in one call. It
 * closes with a result that is not cancelled only when that call returns a quote.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    /// <summary>
    /// Prices every line of a quote at once: the sales representative picks a calculation method
    /// and a percent, and the server replaces the breaks of every line. The result is cancelled
    /// unless the quote was priced.
    /// </summary>
    public class QuoteAllViewModel : ViewModelBase<QuoteDto, DefaultResult>
    {
        /// <summary>
        /// Used only by CalculateQuote, for the single call that prices every line.
        /// </summary>
        private readonly IQuoteService quoteService;

        private QuoteDto quote;
        private SimpleTextCellViewModel headerViewModel;
        /// <summary>
        /// Stays null until Initialize runs, which is why the methods that read it check for null
        /// first.
        /// </summary>
        private QuoteAllDiscountViewModel discountViewModel;
        private ListViewGroupViewModel sections;
        private string clearButtonText;
        private string calculateQuoteButtonText;
        private MvxCommand clearCommand;
        private MvxAsyncCommand calculateQuoteCommand;

        public QuoteDto Quote
        {
            get => quote;
            set
            {
                quote = value;
                RaisePropertyChanged(() => Quote);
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

        public string ClearButtonText
        {
            get => clearButtonText;
            set
            {
                clearButtonText = value;
                RaisePropertyChanged(() => ClearButtonText);
            }
        }

        public string CalculateQuoteButtonText
        {
            get => calculateQuoteButtonText;
            set
            {
                calculateQuoteButtonText = value;
                RaisePropertyChanged(() => CalculateQuoteButtonText);
            }
        }

        /// <summary>
        /// The ?? creates the command on first read and returns that same instance on every later
        /// read, so bindings keep one command.
        /// </summary>
        public MvxCommand ClearCommand => clearCommand = clearCommand ?? new MvxCommand(Clear);

        public MvxAsyncCommand CalculateQuoteCommand => calculateQuoteCommand = calculateQuoteCommand ?? new MvxAsyncCommand(CalculateQuote);

        public QuoteAllViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService,
            ITrackingService trackingService, IClientService clientService, IDeviceService deviceService,
            INetworkService networkService, IPlatformService platformService, IMvxNavigationService navigationService,
            ICartLineService cartLineService, ILocalStorageService localStorageService, ISettingsService settingsService,
            IQuoteService quoteService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService,
                platformService, navigationService, cartLineService, localStorageService, settingsService)
        {
            this.quoteService = quoteService;
        }

        public override void Prepare(QuoteDto parameter)
        {
            // MvvmCross calls Prepare before Initialize, so Quote is already set when Initialize
            // reads its calculation methods.
            Quote = parameter;
        }

        /// <summary>
        /// The methods come with the quote; the first one starts selected, with a percent of 0.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            headerViewModel = new SimpleTextCellViewModel();
            discountViewModel = new QuoteAllDiscountViewModel
            {
                CalculationMethods = new MvxObservableCollection<CalculationMethod>(Quote?.CalculationMethods ?? Enumerable.Empty<CalculationMethod>())
            };
            // With no methods the selection stays null, and CalculateQuote then returns without
            // doing anything.
            discountViewModel.SelectedCalculationMethod = discountViewModel.CalculationMethods.FirstOrDefault();

            // Runs after headerViewModel exists, because ReloadLocalization fills the header text
            // only when that row is non-null.
            ReloadLocalization();

            // Both rows sit in untitled groups, so the list shows no header rows.
            Sections = new ListViewGroupViewModel
            {
                SectionViewModels = new MvxObservableCollection<CellGroupViewModel>
                {
                    new CellGroupViewModel { Cells = new MvxObservableCollection<object> { headerViewModel } },
                    new CellGroupViewModel { Cells = new MvxObservableCollection<object> { discountViewModel } }
                }
            };
        }

        /// <summary>
        /// This is async void, so the titles are set at once but the header text arrives only after
        /// the method has returned.
        /// </summary>
        protected override async void ReloadLocalization()
        {
            base.ReloadLocalization();

            Title = LocalizationConstants.Keyword.QuoteAll.Localized();
            CancelButtonText = LocalizationConstants.Keyword.Cancel.Localized();
            ClearButtonText = LocalizationConstants.Keyword.Clear.Localized();
            CalculateQuoteButtonText = LocalizationConstants.Keyword.QuoteAll.Localized();

            if (headerViewModel != null)
            {
                // The default value is passed along with the message name, in case the site
                // defines no such message.
                headerViewModel.Text = await websiteService.GetSiteMessage(SiteMessageConstants.NameRfqQuoteOrderHeader, SiteMessageConstants.DefaultValueRfqQuoteOrderHeader);
            }
        }

        protected override void Cancel()
        {
            navigationService.Close(this, new DefaultResult { IsCancel = true });
        }

        /// <summary>
        /// Called by the view with the method picked from the discount row.
        /// </summary>
        public void SelectCalculationMethod(CalculationMethod calculationMethod)
        {
            // A null choice is ignored, so the current selection stays as it was.
            if (discountViewModel != null && calculationMethod != null)
            {
                discountViewModel.SelectedCalculationMethod = calculationMethod;
            }
        }

        /// <summary>
        /// Back to the first method and a percent of 0.
        /// </summary>
        private void Clear()
        {
            if (discountViewModel == null)
            {
                return;
            }

            discountViewModel.Percent = 0;
            // This is the same choice Initialize makes; with no methods it leaves the selection
            // null.
            discountViewModel.SelectedCalculationMethod = discountViewModel.CalculationMethods.FirstOrDefault();
        }

        /// <summary>
        /// A percent outside the method's limits stops here with the discount message. Once the
        /// server has priced the lines the screen closes with a result that is not cancelled, so
        /// the quote details reload.
        /// </summary>
        private async Task CalculateQuote()
        {
            if (Quote == null || discountViewModel?.SelectedCalculationMethod == null)
            {
                return;
            }

            if (!discountViewModel.Validate())
            {
                // The flag is set on the discount row, and the alert shows that row's own
                // DiscountMessage as its text.
                discountViewModel.ShouldFocusOnQuantity = true;
                platformService.DisplayNoResultAlert(LocalizationConstants.Keyword.Error.Localized(), discountViewModel.DiscountMessage, LocalizationConstants.Keyword.OK.Localized());
                return;
            }

            // The status is refreshed just before the call; when offline, the popup shows and the
            // server is never asked.
            RefreshOnlineStatus();
            if (IsOffline)
            {
                DisplayOfflinePopup();
                return;
            }

            IsLoading = true;
            try
            {
                // The method is sent by its Value, and the percent is sent as entered.
                var pricedQuote = await quoteService.QuoteAll(Quote.Id, discountViewModel.SelectedCalculationMethod.Value, discountViewModel.Percent);
                if (pricedQuote != null)
                {
                    platformService.DisplayToast(LocalizationConstants.Keyword.Success.Localized());
                    // Loading is cleared before awaiting Close, so the indicator is gone before
                    // the screen leaves; the finally block clearing it again changes nothing.
                    IsLoading = false;
                    await navigationService.Close(this, new DefaultResult { IsCancel = false });
                    return;
                }

                // A null reply leaves the screen open, so the user can try again with the same
                // inputs.
                platformService.DisplayToast(LocalizationConstants.Keyword.Failed.Localized());
            }
            catch (Exception exception)
            {
                // The exception is recorded, the same failed toast is shown, and the screen stays
                // open.
                trackingService.TrackException(exception);
                platformService.DisplayToast(LocalizationConstants.Keyword.Failed.Localized());
            }
            finally
            {
                IsLoading = false;
            }
        }
    }
}
