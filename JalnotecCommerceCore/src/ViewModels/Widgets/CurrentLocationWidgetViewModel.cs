namespace Jalnotec.Commerce.Core.ViewModels.Widgets
{
    using System;
    using System.Threading.Tasks;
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

    /// <summary>
    /// A VMI location: name and address, with a Change Location action. On the VMI page it shows
    /// the current location and follows location changes; the location finder uses it as a list
    /// row (without the action), with the coordinates it looked up.
    /// </summary>
    public class CurrentLocationWidgetViewModel : WidgetViewModel
    {
        private readonly IVmiService vmiService;
        private readonly IMvxMessenger messenger;
        /// <summary>
        /// Kept in a field because the messenger holds subscribers weakly.
        /// </summary>
        private MvxSubscriptionToken token;

        private CurrentLocationWidget widget;
        private VmiLocationModel vmiLocation;
        private string locationName;
        private ThreeLinesCellViewModel threeLinesViewModel = new ThreeLinesCellViewModel();
        private string title;
        private string changeLocationTitle;
        private string noLocationText;
        private bool hasAction = true;
        private bool showChangeLocation = true;
        private bool isSelected;
        private GooglePlace latLong;
        private string hourTextHtml;
        private bool isVisibleHour;
        private MvxAsyncCommand changeLocationCommand;

        public CurrentLocationWidgetViewModel(IMvxNavigationService navigationService,
                                              ITrackingService trackingService,
                                              IVmiService vmiService,
                                              IMvxMessenger messenger)
            : base(navigationService, trackingService)
        {
            this.vmiService = vmiService;
            this.messenger = messenger;
            this.ReloadLocalization();
        }

        /// <summary>
        /// Hides the base Widget; set only when the view model is a widget of a page.
        /// </summary>
        public new CurrentLocationWidget Widget
        {
            get => this.widget;
            set
            {
                this.widget = value;
                base.Widget = value;
            }
        }

        /// <summary>
        /// Setting it fills the name and the address lines.
        /// </summary>
        public VmiLocationModel VmiLocation
        {
            get => this.vmiLocation;
            set
            {
                this.vmiLocation = value;
                this.UpdateLocationTexts();
                this.RaisePropertyChanged(() => this.VmiLocation);
                this.RaisePropertyChanged(() => this.HasLocation);
            }
        }

        public bool HasLocation => this.VmiLocation != null;

        public string LocationName
        {
            get => this.locationName;
            set
            {
                this.locationName = value;
                this.RaisePropertyChanged(() => this.LocationName);
            }
        }

        /// <summary>
        /// Street, city line and phone of the location's customer.
        /// </summary>
        public ThreeLinesCellViewModel ThreeLinesViewModel
        {
            get => this.threeLinesViewModel;
            set
            {
                this.threeLinesViewModel = value;
                this.RaisePropertyChanged(() => this.ThreeLinesViewModel);
            }
        }

        public string Title
        {
            get => this.title;
            set
            {
                this.title = value;
                this.RaisePropertyChanged(() => this.Title);
            }
        }

        public string ChangeLocationTitle
        {
            get => this.changeLocationTitle;
            set
            {
                this.changeLocationTitle = value;
                this.RaisePropertyChanged(() => this.ChangeLocationTitle);
            }
        }

        /// <summary>
        /// Shown instead of the address while there is no current location.
        /// </summary>
        public string NoLocationText
        {
            get => this.noLocationText;
            set
            {
                this.noLocationText = value;
                this.RaisePropertyChanged(() => this.NoLocationText);
            }
        }

        /// <summary>
        /// True on the VMI page; the location finder turns it off for its rows.
        /// </summary>
        public bool HasAction
        {
            get => this.hasAction;
            set
            {
                this.hasAction = value;
                this.RaisePropertyChanged(() => this.HasAction);
            }
        }

        public bool ShowChangeLocation
        {
            get => this.showChangeLocation;
            set
            {
                this.showChangeLocation = value;
                this.RaisePropertyChanged(() => this.ShowChangeLocation);
            }
        }

        /// <summary>
        /// Set by the location finder on the row it selected.
        /// </summary>
        public bool IsSelected
        {
            get => this.isSelected;
            set
            {
                this.isSelected = value;
                this.RaisePropertyChanged(() => this.IsSelected);
            }
        }

        /// <summary>
        /// Where the location is, as the location finder looked it up; null when unknown.
        /// </summary>
        public GooglePlace LatLong
        {
            get => this.latLong;
            set
            {
                this.latLong = value;
                this.RaisePropertyChanged(() => this.LatLong);
            }
        }

        /// <summary>
        /// Opening hours as HTML; null when there are none to show.
        /// </summary>
        public string HourTextHtml
        {
            get => this.hourTextHtml;
            set
            {
                this.hourTextHtml = value;
                this.RaisePropertyChanged(() => this.HourTextHtml);
            }
        }

        public bool IsVisibleHour
        {
            get => this.isVisibleHour;
            set
            {
                this.isVisibleHour = value;
                this.RaisePropertyChanged(() => this.IsVisibleHour);
            }
        }

        public MvxAsyncCommand ChangeLocationCommand
        {
            get
            {
                this.changeLocationCommand = this.changeLocationCommand ?? new MvxAsyncCommand(this.ChangeLocation);
                return this.changeLocationCommand;
            }
        }

        /// <summary>
        /// Runs only for the page widget: it shows the current location and follows later changes.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize();

            if (this.token == null)
            {
                this.token = this.messenger.Subscribe<VmiChangeLocationMessage>(this.OnChangeLocationMessage);
            }

            this.LoadCurrentLocation();
        }

        public override void ReloadLocalization()
        {
            base.ReloadLocalization();

            this.Title = LocalizationConstants.Keyword.CurrentLocation.Localized();
            this.ChangeLocationTitle = LocalizationConstants.Keyword.ChangeLocation.Localized();
            this.NoLocationText = LocalizationConstants.Keyword.SelectLocation.Localized();
        }

        /// <summary>
        /// Opens the location finder at the current location. A picked location becomes the current
        /// one; the VMI service then tells every widget of the change.
        /// </summary>
        private async Task ChangeLocation()
        {
            try
            {
                var result = await this.navigationService.Navigate<VmiLocationFinderViewModel, VmiLocationModel, VmiLocationFinderResult>(this.vmiService.CurrentVmiLocation);
                if (result?.VmiLocation == null)
                {
                    return;
                }

                this.vmiService.SaveCurrentVmiLocation(result.VmiLocation);
                this.LoadCurrentLocation();
            }
            catch (Exception exception)
            {
                this.trackingService.TrackException(exception);
            }
        }

        private void LoadCurrentLocation()
        {
            this.VmiLocation = this.vmiService.CurrentVmiLocation;
            this.IsLoading = false;
        }

        private void UpdateLocationTexts()
        {
            var customer = this.VmiLocation?.Customer;
            this.LocationName = this.VmiLocation?.Name;
            if (customer == null)
            {
                this.ThreeLinesViewModel.FirstLineValue = null;
                this.ThreeLinesViewModel.SecondLineValue = null;
                this.ThreeLinesViewModel.ThirdLineValue = null;
                return;
            }

            // Same lines as a dealer: "Address1, Address2", then "City, ST 12345", then the phone.
            this.ThreeLinesViewModel.FirstLineValue = string.IsNullOrWhiteSpace(customer.Address2) ? customer.Address1 : $"{customer.Address1}, {customer.Address2}";
            this.ThreeLinesViewModel.SecondLineValue = $"{customer.City}, {customer.State?.Abbreviation} {customer.PostalCode}";
            this.ThreeLinesViewModel.ThirdLineValue = customer.Phone;
        }

        private void OnChangeLocationMessage(VmiChangeLocationMessage message)
        {
            this.LoadCurrentLocation();
        }
    }
}
