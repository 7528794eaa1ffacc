/*
 * A single pickup-location row shows one warehouse's name, distance and selection state. It offers
 * two commands that act on that warehouse: one shows its hours in an alert, and one opens maps at
 * its coordinates. The direction, hours and distance labels are localized once, in the
 * constructor. While Warehouse is null, both commands do nothing.
 */
using System.Net.Http;

namespace Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation
{
    #region Using Directives

    using System.Windows.Input;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using Constants = Jalnotec.Commerce.Core.Services.Constants;

    using MvvmCross.Commands;

    #endregion

    /// <summary>
    /// Row view model built on DefaultActionCellViewModel; the finder keeps a list of these and
    /// matches them by Warehouse.Id.
    /// </summary>
    public class PickUpLocationViewModel : DefaultActionCellViewModel
    {
        /// <summary>
        /// Starts as a fresh instance, so reading ThreeLinesViewModel never returns null unless
        /// null is assigned later.
        /// </summary>
        private ThreeLinesCellViewModel threeLinesViewModel = new ThreeLinesCellViewModel();
        private readonly IPlatformService platformService;
        private readonly IMapService mapService;
        private string warehouseName;
        private string distanceTitle;
        private string distance;
        private string hoursTitle;
        private bool isSelected;
        private bool isSelectable;
        private ICommand hoursCommand;
        private string directionsTitle;
        private ICommand directionsCommand;

        #region Constructors

        public PickUpLocationViewModel(
            IPlatformService platformService,
            IMapService mapService)
        {
            this.platformService = platformService;
            this.mapService = mapService;

            DirectionsTitle = Constants.LocalizationConstants.Keyword.Directions.Localized();
            HoursTitle = Constants.LocalizationConstants.Keyword.Hours.Localized();
            DistanceTitle = Constants.LocalizationConstants.Keyword.Distance.Localized();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Plain auto-property with no change notification, so replacing the warehouse does not
        /// refresh the bound fields by itself.
        /// </summary>
        public Warehouse Warehouse { get; set; }

        public string WarehouseName
        {
            get { return warehouseName; }
            set
            {
                warehouseName = value;
                RaisePropertyChanged(() => WarehouseName);
            }
        }

        public ThreeLinesCellViewModel ThreeLinesViewModel
        {
            get { return threeLinesViewModel; }
            set
            {
                threeLinesViewModel = value;
                RaisePropertyChanged(() => ThreeLinesViewModel);
            }
        }

        public string DistanceTitle
        {
            get { return distanceTitle; }
            set
            {
                distanceTitle = value;
                RaisePropertyChanged(() => DistanceTitle);
            }
        }

        public string Distance
        {
            get { return distance; }
            set
            {
                distance = value;
                RaisePropertyChanged(() => Distance);
            }
        }

        public string HoursTitle
        {
            get { return hoursTitle; }
            set
            {
                hoursTitle = value;
                RaisePropertyChanged(() => HoursTitle);
            }
        }

        /// <summary>
        /// Built on first read and reused, so every binding shares one command.
        /// </summary>
        public ICommand HoursCommand
        {
            get
            {
                hoursCommand = hoursCommand ?? new MvxCommand(ShowHours);
                return hoursCommand;
            }
        }

        public string DirectionsTitle
        {
            get { return directionsTitle; }
            set
            {
                directionsTitle = value;
                RaisePropertyChanged(() => DirectionsTitle);
            }
        }

        public ICommand DirectionsCommand
        {
            get
            {
                directionsCommand = directionsCommand ?? new MvxCommand(ShowDirections);
                return directionsCommand;
            }
        }
        /// <summary>
        /// The finder's SelectedPickUpLocation setter sets and clears this, so at most one row in
        /// that list shows as selected.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        /// <summary>
        /// Only stored and reported to the view; nothing in this class reads it.
        /// </summary>
        public bool IsSelectable
        {
            get { return isSelectable; }
            set
            {
                isSelectable = value;
                RaisePropertyChanged(() => IsSelectable);
            }
        }

        /// <summary>
        /// Uses the warehouse's Hours text as the alert message, under a localized "Hours" title.
        /// </summary>
        public void ShowHours()
        {
            if (Warehouse != null)
            {
                platformService.DisplayNoResultAlert(Constants.LocalizationConstants.Keyword.Hours.Localized(), Warehouse.Hours, Constants.LocalizationConstants.Keyword.OK.Localized());
            }
        }

        /// <summary>
        /// Passes the warehouse's latitude and longitude to the map service.
        /// </summary>
        public void ShowDirections()
        {
            if (Warehouse != null)
            {
                mapService.OpenMaps(Warehouse.Latitude, Warehouse.Longitude);
            }
        }

        #endregion
    }
}
