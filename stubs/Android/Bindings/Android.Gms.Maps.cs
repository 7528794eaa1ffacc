// Stands in for the Google Play Services Maps binding (Xamarin.GooglePlayServices.Maps): Android.Gms.Maps and Android.Gms.Maps.Model.
using System;
using Android.Gms.Maps.Model;
using Android.Runtime;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    /// <summary>
    /// A map; the stand-in draws nothing and keeps the settings the code writes. A camera move
    /// goes to its position at once (an animated one when its time is up), and then, as on a
    /// device once the map has settled, the camera-idle listener is called on the UI thread. The visible region spans the camera's
    /// target at its zoom.
    /// </summary>
    public sealed class GoogleMap : Java.Lang.Object
    {
        private IOnCameraIdleListener cameraIdleListener;

        public bool MyLocationEnabled { get; set; }

        public UiSettings UiSettings { get; } = new UiSettings();

        public CameraPosition CameraPosition { get; private set; }

        public Projection Projection => new Projection(this.CameraPosition);

        public void Clear()
        {
        }

        public Marker AddMarker(MarkerOptions options)
        {
            return new Marker { Position = options.Position };
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public void MoveCamera(CameraUpdate update)
        {
            this.CameraPosition = update.Position;
            Android.App.Application.PostToUiThread(() => this.cameraIdleListener?.OnCameraIdle());
        }

        /// <summary>The camera gets there, and idles, when the animation's time is up.</summary>
        public void AnimateCamera(CameraUpdate update, int durationMs, ICancelableCallback callback)
        {
            Android.App.Application.PostToUiThread(() => this.MoveCamera(update), durationMs);
        }

        public void SetOnMarkerClickListener(IOnMarkerClickListener listener)
        {
        }

        public void SetOnCameraIdleListener(IOnCameraIdleListener listener)
        {
            this.cameraIdleListener = listener;
        }

        public interface IOnMarkerClickListener
        {
            bool OnMarkerClick(Marker marker);
        }

        public interface IOnCameraIdleListener
        {
            void OnCameraIdle();
        }

        public interface ICancelableCallback
        {
        }
    }

    public sealed class UiSettings : Java.Lang.Object
    {
        public bool MyLocationButtonEnabled { get; set; }
    }

    /// <summary>
    /// The stand-in map view shows 360 / 2^zoom degrees of latitude and of longitude around the
    /// camera's target, as a square view 256 pixels wide would.
    /// </summary>
    public sealed class Projection : Java.Lang.Object
    {
        internal Projection(CameraPosition camera)
        {
            var half = 180 / Math.Pow(2, camera.Zoom);
            var target = camera.Target;
            this.VisibleRegion = new VisibleRegion(new LatLngBounds.Builder()
                .Include(new LatLng(target.Latitude - half, target.Longitude - half))
                .Include(new LatLng(target.Latitude + half, target.Longitude + half))
                .Build());
        }

        public VisibleRegion VisibleRegion { get; }
    }

    /// <summary>The camera position a move goes to.</summary>
    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(CameraPosition position)
        {
            this.Position = position;
        }

        internal CameraPosition Position { get; }
    }

    public sealed class CameraUpdateFactory : Java.Lang.Object
    {
        private const float MaxZoom = 21;

        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition)
        {
            return new CameraUpdate(cameraPosition);
        }

        /// <summary>The bounds' centre at the closest zoom that shows them whole (the stand-in's view has no padding).</summary>
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding)
        {
            var span = Math.Max(bounds.Northeast.Latitude - bounds.Southwest.Latitude, bounds.Northeast.Longitude - bounds.Southwest.Longitude);
            var zoom = span <= 0 ? MaxZoom : (float)Math.Min(MaxZoom, Math.Log(360 / span, 2));
            return new CameraUpdate(new CameraPosition.Builder().Target(bounds.Center).Zoom(zoom).Build());
        }
    }

    /// <summary>
    /// The map fragment; GetMapAsync calls back on the UI thread with the fragment's one map.
    /// </summary>
    public class SupportMapFragment : AndroidX.Fragment.App.Fragment
    {
        private GoogleMap map;

        public SupportMapFragment()
        {
        }

        protected SupportMapFragment(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            this.map = this.map ?? new GoogleMap();
            Android.App.Application.PostToUiThread(() => callback.OnMapReady(this.map));
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    /// <summary>
    /// The box spanned by the points given to its builder.
    /// </summary>
    public sealed class LatLngBounds : Java.Lang.Object
    {
        private LatLngBounds(LatLng southwest, LatLng northeast)
        {
            this.Southwest = southwest;
            this.Northeast = northeast;
        }

        public LatLng Southwest { get; }

        public LatLng Northeast { get; }

        public LatLng Center => new LatLng(
            (this.Southwest.Latitude + this.Northeast.Latitude) / 2,
            (this.Southwest.Longitude + this.Northeast.Longitude) / 2);

        public sealed class Builder : Java.Lang.Object
        {
            private double south = double.MaxValue;
            private double west = double.MaxValue;
            private double north = double.MinValue;
            private double east = double.MinValue;

            public Builder Include(LatLng point)
            {
                this.south = Math.Min(this.south, point.Latitude);
                this.north = Math.Max(this.north, point.Latitude);
                this.west = Math.Min(this.west, point.Longitude);
                this.east = Math.Max(this.east, point.Longitude);
                return this;
            }

            public LatLngBounds Build()
            {
                return new LatLngBounds(new LatLng(this.south, this.west), new LatLng(this.north, this.east));
            }
        }
    }

    public sealed class VisibleRegion : Java.Lang.Object
    {
        internal VisibleRegion(LatLngBounds latLngBounds)
        {
            this.LatLngBounds = latLngBounds;
        }

        public LatLngBounds LatLngBounds { get; }
    }

    public sealed class CameraPosition : Java.Lang.Object
    {
        private CameraPosition(LatLng target, float zoom)
        {
            this.Target = target;
            this.Zoom = zoom;
        }

        public LatLng Target { get; }

        public float Zoom { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private LatLng target;
            private float zoom;

            public Builder Target(LatLng location)
            {
                this.target = location;
                return this;
            }

            public Builder Zoom(float zoom)
            {
                this.zoom = zoom;
                return this;
            }

            public CameraPosition Build()
            {
                return new CameraPosition(this.target, this.zoom);
            }
        }
    }

    public sealed class Marker : Java.Lang.Object
    {
        public Java.Lang.Object Tag { get; set; }

        public LatLng Position { get; internal set; }

        public void ShowInfoWindow()
        {
        }
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }

        public MarkerOptions SetPosition(LatLng position)
        {
            this.Position = position;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            return this;
        }
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
    }

    public sealed class BitmapDescriptorFactory : Java.Lang.Object
    {
        public static BitmapDescriptor FromResource(int resourceId)
        {
            return new BitmapDescriptor();
        }
    }
}

namespace Com.Google.Maps.Android
{
    using global::Android.Gms.Maps.Model;

    public class SphericalUtil : Java.Lang.Object
    {
        /// <summary>
        /// The point reached by going distance metres from a start point on the given heading
        /// (degrees clockwise from north), on a sphere of the earth's mean radius.
        /// </summary>
        public static LatLng ComputeOffset(LatLng from, double distance, double heading)
        {
            const double EarthRadius = 6371009;
            var angle = distance / EarthRadius;
            var bearing = heading * Math.PI / 180;
            var lat1 = from.Latitude * Math.PI / 180;
            var lng1 = from.Longitude * Math.PI / 180;
            var lat2 = Math.Asin((Math.Sin(lat1) * Math.Cos(angle)) + (Math.Cos(lat1) * Math.Sin(angle) * Math.Cos(bearing)));
            var lng2 = lng1 + Math.Atan2(Math.Sin(bearing) * Math.Sin(angle) * Math.Cos(lat1), Math.Cos(angle) - (Math.Sin(lat1) * Math.Sin(lat2)));
            return new LatLng(lat2 * 180 / Math.PI, lng2 * 180 / Math.PI);
        }
    }
}
