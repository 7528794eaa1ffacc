/*
 * The constructor reads the saved location from local storage, so CurrentVmiLocation is set before
 * any caller asks. SaveCurrentVmiLocation keeps the property and storage in step and then
 * publishes through UpdateCurrentVmiLocation, which callers can also use alone to refresh
 * listeners. GetClosestVmiLocation only returns a candidate and does not touch CurrentVmiLocation;
 * a caller passes that candidate to SaveCurrentVmiLocation to make it current.
 */
namespace Jalnotec.Commerce.Core.Services
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Models.Parameters;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross.Plugin.Messenger;
    using Newtonsoft.Json;
    using Xamarin.Essentials;

    /// <summary>
    /// Remembers the VMI location the user works at, also across starts of the app, and tells
    /// the VMI widgets through a VmiChangeLocationMessage whenever it changes.
    /// </summary>
    public class VmiCoreService : IVmiService
    {
        /// <summary>
        /// How many locations are compared when looking for the closest one.
        /// </summary>
        private const int ClosestLocationCandidatesCount = 16;

        private readonly IVmiLocationsService vmiLocationsService;
        private readonly IGeoLocationService geoLocationService;
        private readonly IMvxMessenger messenger;
        private readonly ITrackingService trackingService;
        private readonly ILocalStorageService localStorageService;

        public VmiCoreService(IVmiLocationsService vmiLocationsService, IGeoLocationService geoLocationService, IMvxMessenger messenger, ITrackingService trackingService, ILocalStorageService localStorageService)
        {
            this.vmiLocationsService = vmiLocationsService;
            this.geoLocationService = geoLocationService;
            this.messenger = messenger;
            this.trackingService = trackingService;
            this.localStorageService = localStorageService;

            // Runs after every field is assigned, because a bad saved value is reported through
            // trackingService; any earlier, that call would hit a null field.
            this.CurrentVmiLocation = this.LoadSavedVmiLocation();
        }

        public VmiLocationModel CurrentVmiLocation { get; private set; }

        /// <summary>
        /// A null location forgets the saved one.
        /// </summary>
        public void SaveCurrentVmiLocation(VmiLocationModel vmiLocation)
        {
            // Set before storage is touched, so the message published at the end carries the new
            // value, null included.
            this.CurrentVmiLocation = vmiLocation;
            if (vmiLocation == null)
            {
                this.localStorageService.Remove(CoreConstants.Current_VMI_Location_Key);
            }
            else
            {
                this.localStorageService.Save(CoreConstants.Current_VMI_Location_Key, JsonConvert.SerializeObject(vmiLocation));
            }

            // Publishes even when the location is unchanged, so listeners reload on every save.
            this.UpdateCurrentVmiLocation();
        }

        /// <summary>
        /// Tells every listener to reload from CurrentVmiLocation.
        /// </summary>
        public void UpdateCurrentVmiLocation()
        {
            this.messenger.Publish(new VmiChangeLocationMessage(this, this.CurrentVmiLocation));
        }

        /// <summary>
        /// The location whose customer address is nearest to the device. Without a device
        /// position, or when no address can be placed, the first location is returned; null when
        /// the user has no locations or they cannot be loaded.
        /// </summary>
        public async Task<VmiLocationModel> GetClosestVmiLocation()
        {
            try
            {
                // Only the first page of up to 16 locations is fetched, each with its customer
                // expanded so the address is at hand; locations past that page are never compared.
                var result = await this.vmiLocationsService.GetVmiLocations(new VmiLocationQueryParameters
                {
                    Page = 1,
                    PageSize = ClosestLocationCandidatesCount,
                    Expand = new List<string> { "customer" }
                });

                var vmiLocations = result?.VmiLocations;
                if (vmiLocations == null || vmiLocations.Count == 0)
                {
                    return null;
                }

                // A fresh fix is tried first, and the last known position only when that is null;
                // an exception here goes to the catch, which returns null, not the first location.
                var deviceLocation = await this.geoLocationService.GetCurrentLocation() ?? await this.geoLocationService.GetLastKnownLocation();
                if (deviceLocation == null)
                {
                    return vmiLocations[0];
                }

                VmiLocationModel closestLocation = null;
                // Any finite distance replaces this start value, so the first placeable location
                // is taken; for example, distances 12.4 then 3.1 pick the second.
                var closestDistance = double.MaxValue;
                foreach (var vmiLocation in vmiLocations)
                {
                    if (vmiLocation.Customer == null)
                    {
                        continue;
                    }

                    // One awaited address lookup per candidate, in turn, so up to 16 lookups run
                    // before a result comes back.
                    var place = await this.vmiLocationsService.GetPlaceFromAddresss(vmiLocation.Customer);
                    if (place == null)
                    {
                        continue;
                    }

                    var distance = this.geoLocationService.GetDistanceBetweenPoints(deviceLocation, new Location { Latitude = place.Latitude, Longitude = place.Longitude });
                    // Strict less-than keeps the earlier location on a tie.
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        closestLocation = vmiLocation;
                    }
                }

                return closestLocation ?? vmiLocations[0];
            }
            catch (Exception exception)
            {
                this.trackingService.TrackException(exception);
                return null;
            }
        }

        private VmiLocationModel LoadSavedVmiLocation()
        {
            var json = this.localStorageService.Load(CoreConstants.Current_VMI_Location_Key);
            // No saved value leaves CurrentVmiLocation null until a location is saved.
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            try
            {
                return JsonConvert.DeserializeObject<VmiLocationModel>(json);
            }
            catch (JsonException exception)
            {
                this.trackingService.TrackException(exception);
                return null;
            }
        }
    }
}
