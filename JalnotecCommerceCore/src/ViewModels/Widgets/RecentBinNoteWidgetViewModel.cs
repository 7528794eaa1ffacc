/*
 * Shows a dashboard widget listing up to three recent notes for the current VMI location, each
 * filled in with details from the bin it belongs to. Initialize sets the localized labels and then
 * starts a load. A VmiChangeLocationMessage from the messenger starts the same load again. Each
 * load reads the location from vmiService, asks vmiLocationsService for the first page of notes,
 * then fetches each note's bin in turn. The new collection replaces DataSource only after every
 * item is built. Both commands show a platform alert.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.Parameters;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System.Windows.Input;

namespace Jalnotec.Commerce.Core.ViewModels.Widgets
{
    public class RecentBinNoteWidgetViewModel : WidgetViewModel
    {
        #region Dependences

        private readonly IPlatformService platformService;
        private readonly IVmiLocationsService vmiLocationsService;
        private readonly IVmiService vmiService;
        private readonly IMvxMessenger messenger;

        #endregion Dependences

        #region Fields

        /// <summary>
        /// Holds the messenger subscription. MvvmCross subscriptions are removed once their token
        /// is garbage collected, so keeping this reference keeps the location-change handler alive.
        /// </summary>
        private MvxSubscriptionToken token;
        private API.Models.ContentManagement.Widgets.RecentBinNoteWidget widget;
        /// <summary>
        /// Always replaced as a whole, never edited in place, so a bound view gets a single
        /// property change per load.
        /// </summary>
        private MvxObservableCollection<RecentBinNoteItemWidgetViewModel> dataSource;
        private string viewAllBinNotes;
        private ICommand viewAllBinNotesCommand;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Unlike the other properties, this setter raises no property change, so bindings are not
        /// told when Widget is reassigned.
        /// </summary>
        public API.Models.ContentManagement.Widgets.RecentBinNoteWidget Widget
        {
            get
            {
                return widget;
            }
            set
            {
                widget = value;
            }
        }

        public MvxObservableCollection<RecentBinNoteItemWidgetViewModel> DataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                dataSource = value;
                RaisePropertyChanged(() => DataSource);
            }
        }

        public string ViewAllBinNotes
        {
            get
            {
                return viewAllBinNotes;
            }
            set
            {
                viewAllBinNotes = value;
                RaisePropertyChanged(() => ViewAllBinNotes);
            }
        }

        public ICommand ViewAllBinNotesCommand
        {
            get
            {
                // The command is created on first read and reused after that, so every binding
                // gets the same instance.
                viewAllBinNotesCommand = viewAllBinNotesCommand ?? (new MvxCommand(ActionViewAllBinNotes));
                return viewAllBinNotesCommand;
            }
        }

        #endregion

        #region Ctor

        public RecentBinNoteWidgetViewModel(IMvxNavigationService navigationService, ITrackingService trackingService, IPlatformService platformService, IVmiLocationsService vmiLocationsService, IVmiService vmiService, IMvxMessenger messenger) : base(navigationService, trackingService)
        {
            this.platformService = platformService;
            this.vmiLocationsService = vmiLocationsService;
            this.vmiService = vmiService;
            this.messenger = messenger;

            // Subcribe the change location messager
            token = this.messenger.Subscribe<VmiChangeLocationMessage>(OnChangeLocationMessage);
        }

        #endregion Ctor

        #region Methods
        public override async System.Threading.Tasks.Task Initialize()
        {
            await base.Initialize();
            // Localization runs before the load, so DataSource is usually still null at this point
            // and the item loop is skipped. New items get their ViewNote text when they are built.
            ReloadLocalization();
            LoadDataInfos();

        }

        public override void ReloadLocalization()
        {
            base.ReloadLocalization();

            // When called again after a language switch, this rewrites the header label and each
            // existing item's ViewNote. UpdatedBy keeps the text it was given at load time.
            ViewAllBinNotes = LocalizationConstants.Keyword.ViewAllBinNotes.Localized();

            // Update item viewmodels
            if (DataSource != null)
            {
                foreach (var viewmodel in DataSource)
                {
                    viewmodel.ViewNote = LocalizationConstants.Keyword.ViewNote.Localized();
                }
            }
        }

        #region Service

        /// <summary>
        /// Fire-and-forget (async void): callers cannot await it, so a failed request is caught and
        /// tracked here. A location switch while
        /// a load is still running starts a second load, and whichever finishes last sets
        /// DataSource.
        /// </summary>
        private async void LoadDataInfos()
        {
            // Get current VMI location object
            var currentLocation = vmiService.CurrentVmiLocation;
            // Without a current location, nothing is requested and IsLoading is not touched, so
            // any earlier DataSource stays visible.
            if (currentLocation != null)
            {
                // Page 1 with page size 3 asks only for the first three notes, in whatever order
                // the service returns them.
                var queryParameters = new BaseVmiLocationQueryParameters
                {
                    VmiLocationId = currentLocation.Id,
                    Page = 1,
                    PageSize = 3
                };

                try
                {
                    IsLoading = true;
                    // Items go into a local collection that is assigned once at the end, so the
                    // bound list never shows a half-built state.
                    var dataSource = new MvxObservableCollection<RecentBinNoteItemWidgetViewModel>();

                    // Get notes in the current vmi location with query parameters
                    var result = await vmiLocationsService.GetVmiLocationNotes(queryParameters);
                    if (result != null && result.VmiNotes != null)
                    {
                        foreach (VmiNoteModel note in result.VmiNotes)
                        {
                            var itemViewmodel = new RecentBinNoteItemWidgetViewModel
                            {
                                Content = note?.Note,

                                ViewNote = LocalizationConstants.Keyword.ViewNote.Localized(),
                                ViewNoteCommand = new MvxAsyncCommand(ViewNoteAction)
                            };
                            // A note without a bin id is still listed, but its bin number,
                            // updated-by and date stay unset.
                            if (note.VmiBinId.HasValue)
                            {
                                var binParameters = new VmiBinDetailParameters
                                {
                                    VmiLocationId = currentLocation.Id,
                                    VmiBinId = note.VmiBinId.Value
                                };

                                // Bin lookups run one after another inside the loop, so three
                                // notes with bins cost three sequential requests after the notes
                                // request. An exception from any one of them ends the whole load.
                                var bin = await vmiLocationsService.GetVmiBin(binParameters);
                                if (bin != null)
                                {
                                    itemViewmodel.BinNumber = bin.BinNumber;
                                    // The text is the localized label, then " : ", then the bin's
                                    // last count user name. If that name is null, the text ends
                                    // with " : ".
                                    itemViewmodel.UpdatedBy = LocalizationConstants.Keyword.UpdatedBy.Localized() + " : " + bin.LastCountUserName;
                                    // LastOrderDate is formatted with the shared CoreConstants
                                    // format, or left as an empty string when the bin has no date.
                                    itemViewmodel.UpdatedDate = bin.LastOrderDate.HasValue ? bin.LastOrderDate.Value.ToString(CoreConstants.DateFormatString) : string.Empty;
                                }
                            }

                            dataSource.Add(itemViewmodel);
                        }
                    }

                    DataSource = dataSource;
                }
                catch (System.Exception exception)
                {
                    // A failed request is tracked and leaves DataSource as it was.
                    trackingService.TrackException(exception);
                }
                finally
                {
                    // Because this runs in finally, the loading flag clears on success and on a
                    // tracked failure alike.
                    IsLoading = false;
                }
            }
        }

        #endregion

        #region Full action

        /// <summary>
        /// Shows an alert with an empty title and the localized OK button. No navigation happens.
        /// </summary>
        private async System.Threading.Tasks.Task ViewNoteAction()
        {
            platformService.DisplayNoResultAlert(string.Empty, "Under Contruction", LocalizationConstants.Keyword.OK.Localized());

        }

        private async void ActionViewAllBinNotes()
        {
            platformService.DisplayNoResultAlert(string.Empty, "Under Contruction", LocalizationConstants.Keyword.OK.Localized());

        }

        #endregion

        /// <summary>
        /// The message contents are ignored, since LoadDataInfos reads the location from
        /// vmiService. That service must already hold the new location when the message is
        /// published.
        /// </summary>
        private void OnChangeLocationMessage(MvxMessage message)
        {
            // Change location message
            LoadDataInfos();
        }

        #endregion Methods
    }
}
