/*
 * A bindable cell for one dealer in the locator list, filled by DealerLocationHelper. Its
 * localized section titles are set once in the constructor, so they stay in the language that was
 * active when the cell was built. The cell keeps the Dealer model so that ShowDirections can pass
 * its coordinates to the map service. ShowHours toggles IsVisibleHour, which shows or hides the
 * hours. Every bindable setter raises a change notification, even when the new value equals the
 * old one.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Dealers
{
    using System.Windows.Input;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross.Commands;

    public class DealerLocationViewModel : DefaultActionCellViewModel
    {
        private readonly IMapService mapService;
        private string dealerName;
        /// <summary>
        /// Created up front so the helper can set the three address lines without a null check.
        /// </summary>
        private ThreeLinesCellViewModel threeLinesViewModel = new ThreeLinesCellViewModel();
        private string distanceTitle;
        private string distance;
        private string hoursTitle;
        private string directionsTitle;
        private ICommand directionsCommand;
        private string hourTextHtml;
        private bool isVisibleHour;

        public DealerLocationViewModel(IMapService mapService)
        {
            this.mapService = mapService;
            this.DirectionsTitle = LocalizationExtensions.Localized(LocalizationConstants.Keyword.Directions);
            this.HoursTitle = LocalizationExtensions.Localized(LocalizationConstants.Keyword.Hours);
            this.DistanceTitle = LocalizationExtensions.Localized(LocalizationConstants.Keyword.Distance);
        }

        /// <summary>
        /// A plain property with no change notification; ShowDirections reads its coordinates.
        /// </summary>
        public Dealer Dealer { get; set; }

        public string DealerName
        {
            get => this.dealerName;

            set
            {
                this.dealerName = value;
                this.RaisePropertyChanged(() => this.DealerName);
            }
        }

        public ThreeLinesCellViewModel ThreeLinesViewModel
        {
            get => this.threeLinesViewModel;

            set
            {
                this.threeLinesViewModel = value;
                this.RaisePropertyChanged(() => this.ThreeLinesViewModel);
            }
        }

        public string DistanceTitle
        {
            get => this.distanceTitle;

            set
            {
                this.distanceTitle = value;
                this.RaisePropertyChanged(() => this.DistanceTitle);
            }
        }

        public string Distance
        {
            get => this.distance;

            set
            {
                this.distance = value;
                this.RaisePropertyChanged(() => this.Distance);
            }
        }

        public string HoursTitle
        {
            get => this.hoursTitle;

            set
            {
                this.hoursTitle = value;
                this.RaisePropertyChanged(() => this.HoursTitle);
            }
        }

        public string DirectionsTitle
        {
            get => this.directionsTitle;

            set
            {
                this.directionsTitle = value;
                this.RaisePropertyChanged(() => this.DirectionsTitle);
            }
        }

        /// <summary>
        /// Created on first access and then reused, so every binding gets the same command
        /// instance.
        /// </summary>
        public ICommand DirectionsCommand =>
            this.directionsCommand ?? (this.directionsCommand = new MvxCommand(this.ShowDirections));

        /// <summary>
        /// This is a public field, not a property, so assigning it raises no notification.
        /// </summary>
        public float WebViewHeight;

        public void ShowHours()
        {
            // Each call flips the flag, so two calls return it to its starting state.
            this.IsVisibleHour = !this.IsVisibleHour;
        }

        public void ShowDirections()
        {
            // Without a dealer, for example when the helper was given null, asking for directions
            // does nothing.
            if (this.Dealer == null)
            {
                return;
            }

            this.mapService.OpenMaps(this.Dealer.Latitude, this.Dealer.Longitude);
        }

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
    }
}
