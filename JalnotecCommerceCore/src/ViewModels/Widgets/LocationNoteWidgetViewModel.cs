/*
 * Shows the note stored on the current VMI location and lets the user edit it. Initialize fills
 * the localized prompt and title, then reads the note from the VMI service. The same read runs
 * again after the edit page returns without cancelling, and whenever a VmiChangeLocationMessage
 * arrives. The edit command navigates to the note page with the current location and awaits its
 * result.
 */
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.VMI;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Jalnotec.Commerce.Core.ViewModels.Widgets
{
    public class LocationNoteWidgetViewModel : WidgetViewModel
    {
        private readonly IPlatformService platformService;
        private readonly IVmiService vmiService;
        /// <summary>
        /// Holding the token in a field keeps the messenger subscription alive as long as this view
        /// model lives, since an MvvmCross messenger subscription ends once its token is collected.
        /// </summary>
        private MvxSubscriptionToken token;
        private readonly IMvxMessenger messenger;

        private LocationNoteWidget widget;
        public LocationNoteWidget Widget
        {
            get { return widget; }
            // A plain setter with no change notification, so bound views are not told when it
            // changes.
            set { widget = value; }
        }

        private string vmiLocationNote;
        public string VmiLocationNote
        {
            get { return vmiLocationNote; }
            set
            {
                vmiLocationNote = value;
                RaisePropertyChanged(() => VmiLocationNote);
            }
        }

        private string enterLocationNoteMessage;
        public string EnterLocationNoteMessage
        {
            get { return enterLocationNoteMessage; }
            set
            {
                enterLocationNoteMessage = value;
                RaisePropertyChanged(() => EnterLocationNoteMessage);
            }
        }

        private string editLocationNoteTitle;
        public string EditLocationNoteTitle
        {
            get { return editLocationNoteTitle; }
            set
            {
                editLocationNoteTitle = value;
                RaisePropertyChanged(() => EditLocationNoteTitle);
            }
        }

        private ICommand editLocationNoteCommand;
        public ICommand EditLocationNoteCommand
        {
            get
            {
                editLocationNoteCommand = editLocationNoteCommand ?? new MvxCommand(EditLocationNote);
                return editLocationNoteCommand;
            }
        }

        public LocationNoteWidgetViewModel(IMvxNavigationService navigationService, 
            ITrackingService trackingService,
            IPlatformService platformService,
            IVmiService vmiService,
            IMvxMessenger messenger)
            : base(navigationService, trackingService)
        {
            this.platformService = platformService;
            this.vmiService = vmiService;
            this.messenger = messenger;
            // The subscription is made in the constructor, so location changes refresh the note
            // even before Initialize runs.
            token = this.messenger.Subscribe<VmiChangeLocationMessage>(OnChangeLocationMessage);
        }

        public override Task Initialize()
        {
            // Runs localization first, then the note read, then the base initialization.
            ReloadLocalization();
            LoadData();
            return base.Initialize();
        }

        public override void ReloadLocalization()
        {
            base.ReloadLocalization();

            // The EnterLocationNote text is a format string that receives the localized edit title
            // as its first argument, so the prompt can name the edit action.
            EnterLocationNoteMessage = string.Format(LocalizationConstants.Keyword.EnterLocationNote.Localized(), LocalizationConstants.Keyword.EditLocationNote.Localized());
            EditLocationNoteTitle = LocalizationConstants.Keyword.EditLocationNote.Localized();
        }

        public async void EditLocationNote()
        {
            // Passes the current location to the note page and waits for its DefaultResult.
            var result = await navigationService.Navigate<VmiLocationNoteViewModel, VmiLocationModel, DefaultResult>(vmiService.CurrentVmiLocation);

            // A null result counts as a save. The note is re-read unless the page returned a
            // result marked IsCancel.
            if (result == null || !result.IsCancel)
            {
                LoadData();
            }
        }

        private void LoadData()
        {
            // With no current location, the note becomes null.
            VmiLocationNote = vmiService.CurrentVmiLocation?.Note;
            // IsLoading is cleared after every read, including a read triggered by a location
            // message.
            IsLoading = false;
        }

        private void OnChangeLocationMessage(MvxMessage message)
        {
            // The message content is ignored, and the note is simply re-read from the service's
            // current location.
            LoadData();
        }
    }
}
