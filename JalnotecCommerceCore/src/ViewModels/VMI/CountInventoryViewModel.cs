/*
 * Runs the screen where a user enters a quantity for a VMI bin, either to post it as a bin count
 * or to hand it back to the caller. Prepare stores the bin and mode. Initialize builds four cells,
 * localizes their titles, copies bin data into them and publishes them as one section. Submit
 * requires a non-zero quantity; in Order mode with a known location it posts the count and stays
 * open on failure, and otherwise it closes with the bin and quantity. Cancel asks for confirmation
 * before closing with IsCanceled set.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Threading.Tasks;
using Jalnotec.Commerce.Core.Extensions;
using LocalizationExtensions = Jalnotec.Commerce.Core.Services.LocalizationExtensions;

namespace Jalnotec.Commerce.Core.ViewModels.VMI {
    public class CountInventoryViewModel : ViewModelBase<CountInventoryParameters, CountInventoryResult> {
        private readonly IVmiLocationsService vmiLocationsService;
        private readonly IVmiService vmiService;

        /// <summary>
        /// Chooses the submit button text and whether Done posts a count. It keeps the enum's
        /// default value when no parameters arrive.
        /// </summary>
        private SubmitMode currentMode;
        private bool isRequiredDataEntered;
        /// <summary>
        /// Location id captured in Initialize. Guid.Empty makes Done skip posting and close
        /// directly, even in Order mode.
        /// </summary>
        private Guid currentVmiLocationId;

        private CountInventoryProductImageViewModel productImageViewModelCell;
        private CountInventoryProductInfoViewModel productInfoViewModelCell;
        private RadioOptionsCellViewModel optionsViewModelCell;
        private StaticActionBarViewModel staticActionBarViewModelCell;

        private VmiBinModel vmiBin;
        private ListViewGroupViewModel sections;
        private MvxCommand submitCommand;
        private MvxCommand closeCommand;

        private bool shouldClearFocus;

        protected override string ScreenName => AnalyticsConstants.ScreenNameCountInventory;

        public VmiBinModel VmiBin {
            get => vmiBin;
            set {
                vmiBin = value;

                RaisePropertyChanged(() => VmiBin);
            }
        }

        public ListViewGroupViewModel Sections {
            get => sections;
            set {
                sections = value;
                RaisePropertyChanged(() => Sections);
            }
        }

        /// <summary>
        /// Created on first access and then reused. The action bar receives this same instance, so
        /// its button runs Done.
        /// </summary>
        public MvxCommand SubmitCommand {
            get {
                submitCommand = submitCommand ?? new MvxCommand(Done);
                return submitCommand;
            }
        }

        public MvxCommand CloseCommand {
            get {
                closeCommand = closeCommand ?? new MvxCommand(Cancel);
                return closeCommand;
            }
        }

        /// <summary>
        /// Pulsed true then false in Done, so each submit raises a fresh true notification telling
        /// the view to drop keyboard focus.
        /// </summary>
        public bool ShouldClearFocus {
            get => shouldClearFocus;
            set {
                shouldClearFocus = value;

                RaisePropertyChanged(() => ShouldClearFocus);
            }
        }

        public CountInventoryViewModel(IWebsiteService websiteService, IAppConfigurationService appConfigurationService, ITrackingService trackingService, IClientService clientService, IDeviceService deviceService, INetworkService networkService,
            IPlatformService platformService, IMvxNavigationService navigationService, ICartLineService cartLineService, ILocalStorageService localStorageService,
            ISettingsService settingsService, IVmiLocationsService vmiLocationsService, IVmiService vmiService)
            : base(websiteService, appConfigurationService, trackingService, clientService, deviceService, networkService, platformService, navigationService, cartLineService, localStorageService, settingsService) {
            this.vmiLocationsService = vmiLocationsService;
            this.vmiService = vmiService;
        }

        /// <summary>
        /// A null parameter is ignored, leaving VmiBin null and currentMode at its default, so the
        /// cells later show blank values.
        /// </summary>
        public override void Prepare(CountInventoryParameters parameter) {
            if (parameter != null) {
                VmiBin = parameter.VmiBin;
                currentMode = parameter.Mode;
            }
        }

        /// <summary>
        /// Cells are created first because both localization and data filling write into them. The
        /// base task is returned rather than awaited, so the location id is read and the cells are
        /// filled right after the base work starts.
        /// </summary>
        public override Task Initialize() {
            CreateCountInventoryProductImageIfNeeded();
            CreateCountInventoryProductInfoIfNeeded();
            CreateActionsViewModelINeeded();
            CreateStaticActionsBarIfNeeded();

            var task = base.Initialize();
            // Read only here. Done checks this captured id, while PostBinCount reads the service's
            // current location again.
            currentVmiLocationId = vmiService.CurrentVmiLocation.Id;

            ReloadLocalization();
            UpdateViewModelProperties();

            return task;
        }

        /// <summary>
        /// The null checks let this run before the cells exist. Labels get a trailing ": " except
        /// the two section headings.
        /// </summary>
        protected override void ReloadLocalization() {
            base.ReloadLocalization();

            if (productInfoViewModelCell != null) {
                productInfoViewModelCell.PreviousCountTitle = LocalizationConstants.Keyword.PreviousCount.Localized();
                productInfoViewModelCell.PreviousCountDateTitle = LocalizationConstants.Keyword.Date.Localized() + ": ";
                productInfoViewModelCell.PreviousCountQtyTitle = LocalizationConstants.Keyword.CountQTY.Localized() + ": ";
                productInfoViewModelCell.PreviousOrderTitle = LocalizationConstants.Keyword.PreviouseOrder.Localized();
                productInfoViewModelCell.PreviousOrderDateTitle = LocalizationConstants.Keyword.Date.Localized() + ": ";
                productInfoViewModelCell.PreviousOrderQtyTitle = LocalizationConstants.Keyword.OrderQTY.Localized() + ": ";
                productInfoViewModelCell.PreviousOrderNumberTitle = LocalizationConstants.Keyword.OrderSign.Localized() + ": ";
                productInfoViewModelCell.PartNumberTitle = LocalizationConstants.Keyword.PartNumberSign.Localized() + ": ";
                productInfoViewModelCell.MyPartNumberTitle = LocalizationConstants.Keyword.MyPartNumberSign.Localized() + ": ";
                productInfoViewModelCell.ManufactureTitle = LocalizationConstants.Keyword.ManufactureSign.Localized() + ": ";
                productInfoViewModelCell.BinNumberTitle = LocalizationConstants.Keyword.BinSign.Localized() + ": ";
            }

            if (staticActionBarViewModelCell != null) {
                staticActionBarViewModelCell.QtyTitle = LocalizationConstants.Keyword.QTY.Localized();
                // Order mode labels the button with the AddToOrder key; any other mode uses the
                // Update key.
                staticActionBarViewModelCell.SubmitButtonTitle = currentMode == SubmitMode.Order ? LocalizationConstants.Keyword.AddToOrder.Localized() : LocalizationConstants.Keyword.Update.Localized();
            }
        }

        /// <summary>
        /// Unlike the other Create methods, this builds a new radio cell on every call. Each
        /// UpdateViewModelProperties call therefore resets the selection to History (option 0), and
        /// the option names are localized only here, not in ReloadLocalization.
        /// </summary>
        private void CreateActionsViewModelINeeded() {
            optionsViewModelCell = new RadioOptionsCellViewModel() {
                FirstOption = new OptionViewModel() {
                    IsOn = true,
                    OptionId = 0,
                    OptionName = LocalizationConstants.Keyword.History.Localized()
                },
                SecondOption = new OptionViewModel {
                    IsOn = false,
                    OptionId = 1,
                    OptionName = LocalizationConstants.Keyword.ProductInfo.Localized()
                },
                HasAction = true,
                ActionLink = new MvxCommand(ChangeQuoteActions)
            };
        }

        private void CreateCountInventoryProductImageIfNeeded() {
            if (productImageViewModelCell == null) {
                productImageViewModelCell = new CountInventoryProductImageViewModel();
            }
        }

        private void CreateCountInventoryProductInfoIfNeeded() {
            if (productInfoViewModelCell == null) {
                productInfoViewModelCell = new CountInventoryProductInfoViewModel();
            }
        }

        private void CreateStaticActionsBarIfNeeded() {
            if (staticActionBarViewModelCell == null) {
                staticActionBarViewModelCell = new StaticActionBarViewModel() {
                    SubmitCommand = SubmitCommand, ShouldFocusOnQuantity = true
                };
            }
        }

        /// <summary>
        /// Repeats the Create calls, then copies bin data into the cells. It replaces Sections with
        /// a single group ordered image, options, info, action bar, and assigning Sections raises
        /// the change that rebinds the list.
        /// </summary>
        private void UpdateViewModelProperties() {
            CreateCountInventoryProductImageIfNeeded();
            CreateCountInventoryProductInfoIfNeeded();
            CreateActionsViewModelINeeded();
            CreateStaticActionsBarIfNeeded();

            productImageViewModelCell.ImagePath = vmiBin?.Product?.MediumImagePath;
            productImageViewModelCell.BrandName = vmiBin?.Product?.Brand?.Name;
            productImageViewModelCell.ProductTitle = vmiBin?.Product?.ShortDescription;

            productInfoViewModelCell.PartNumberValue = VmiBin?.Product?.GetProductNumber(false);
            productInfoViewModelCell.MyPartNumberValue = vmiBin?.Product?.CustomerName;
            productInfoViewModelCell.ManufactureValue = vmiBin?.Product?.ManufacturerItem;

            staticActionBarViewModelCell.QtyValue = 0;
            // A missing last count seeds 0, which Done treats as no entry. Otherwise the int cast
            // drops any fraction, so 12.7 becomes 12.
            staticActionBarViewModelCell.QtyValue = vmiBin?.LastCountQty == null ? 0 : (int)vmiBin.LastCountQty;

            // The count before this one is the bin's last count, so its fields are tested and shown.
            productInfoViewModelCell.PreviousCountDateValue = vmiBin?.LastCountDate == null ? string.Empty : vmiBin?.LastCountDate.ToString();
            // Uses group separators and at most two decimals in the current culture; for example,
            // 1234.5 shows as 1,234.5 and 3 shows as 3.
            productInfoViewModelCell.PreviousCountQtyValue = vmiBin?.LastCountQty == null ? string.Empty : vmiBin?.LastCountQty.Value.ToString("#,##0.##");
            productInfoViewModelCell.BinNumberValue = vmiBin?.BinNumber;

            // The previous order fields are always blanked; nothing here fills them from the bin.
            productInfoViewModelCell.PreviousOrderDateValue = string.Empty;
            productInfoViewModelCell.PreviousOrderQtyValue = string.Empty;
            productInfoViewModelCell.PreviousOrderNumberValue = string.Empty;

            Sections = new ListViewGroupViewModel {
                SectionViewModels = new MvxObservableCollection<CellGroupViewModel>() {
                    new CellGroupViewModel() {
                        Cells = new MvxObservableCollection<object> {
                            productImageViewModelCell, optionsViewModelCell, productInfoViewModelCell, staticActionBarViewModelCell
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Routes the close button through a confirmation alert instead of closing immediately.
        /// </summary>
        protected override void Cancel() {
            ShowCreditCardChangesAlert();
        }

        /// <summary>
        /// Closes only when the alert returns 0; any other result keeps the screen open with the
        /// entered quantity intact.
        /// </summary>
        private async Task ShowCreditCardChangesAlert() {
            var result = await platformService.DisplayAlertAsync(string.Empty, LocalizationConstants.Keyword.ChangesWillBeLost.Localized(), LocalizationConstants.Keyword.OK.Localized(), LocalizationConstants.Keyword.Cancel.Localized());
            if (result == 0) {
                await navigationService.Close(this, new CountInventoryResult {
                    IsCanceled = true,
                    VmiBin = VmiBin
                });
            }
        }

        /// <summary>
        /// Switches the selected option and shows the product info block exactly when the second
        /// option is on.
        /// </summary>
        private void ChangeQuoteActions() {
            optionsViewModelCell?.SwitchOption();
            productInfoViewModelCell.IsShowProductInfo = (bool)optionsViewModelCell?.SecondOption?.IsOn;
        }

        /// <summary>
        /// Returns early while the base reports a data loading failure. A quantity of 0, or a
        /// missing action bar, shows a "quantity is required" alert and keeps the screen open;
        /// negative values pass this check.
        /// </summary>
        private async void Done() {
            if (DoesDataLoadingFailed) {
                return;
            }

            ShouldClearFocus = true;
            ShouldClearFocus = false;

            isRequiredDataEntered = true;
            if (staticActionBarViewModelCell == null
                || staticActionBarViewModelCell.QtyValue.Equals(0)) {
                isRequiredDataEntered = false;
            }

            if (!isRequiredDataEntered) {
                platformService.DisplayNoResultAlert(string.Empty, LocalizationConstants.Keyword.QuantityIsRequired.Localized(), LocalizationConstants.Keyword.OK.Localized());
            }
            else {
                // Only Order mode with a known location posts the count. In every other case the
                // caller receives the quantity in the result.
                if (currentMode == SubmitMode.Order && !currentVmiLocationId.Equals(Guid.Empty)) {
                    var vmiCountResult = await PostBinCount();

                    // Null means the post failed and PostBinCount has already shown an alert, so
                    // the screen stays open for another try.
                    if (vmiCountResult == null) {
                        return;
                    }
                }

                await navigationService.Close(this, new CountInventoryResult {
                    VmiBin = VmiBin,
                    Quantity = staticActionBarViewModelCell.QtyValue
                });
            }
        }

        /// <summary>
        /// Builds the count from the bar quantity and the bin's product and bin ids, then saves it
        /// for the service's current location. An Error shows its message, and a null response or
        /// model shows a generic failure alert. The returned model serves Done only as a success
        /// check.
        /// </summary>
        private async Task<VmiCountModel> PostBinCount() {
            var vmic = new VmiCountModel {
                Count = staticActionBarViewModelCell.QtyValue,
                ProductId = vmiBin.Product.Id,
                VmiBinId = vmiBin.Id
            };

            var vmiCountResult = await vmiLocationsService.SaveBinCount(vmiService.CurrentVmiLocation.Id, VmiBin.Id, vmic);

            if (vmiCountResult?.Error != null) {
                platformService.DisplayNoResultAlert(string.Empty, vmiCountResult.Error.Message, LocalizationConstants.Keyword.OK.Localized());
            }
            else if (vmiCountResult == null || vmiCountResult.Model == null) {
                platformService.DisplayNoResultAlert(string.Empty, LocalizationConstants.Keyword.Failed.Localized(), LocalizationConstants.Keyword.OK.Localized());
            }

            return vmiCountResult?.Model;
        }
    }
}
