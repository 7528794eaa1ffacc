// Stands in for Mono.Android: the small namespaces the Droid code touches (Android, Android.Net, Android.Provider,
// Android.Locations, Android.Hardware.Camera2, Android.Webkit).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Camera = "android.permission.CAMERA";
        }
    }

    /// <summary>The framework's own resource ids.</summary>
    public static class Resource
    {
        public static class Attribute
        {
            public const int StateChecked = 16842912;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return this.text;
        }
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>A setting of the stand-in device: whether its network is connected (default true).</summary>
        public static bool Connected { get; set; } = true;

        /// <summary>
        /// This is never null here, and disconnection shows only through IsConnected. Android
        /// returns null when no network is active.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo { get; } = new NetworkInfo();
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => ConnectivityManager.Connected;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionSettings = "android.settings.SETTINGS";
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>The great-circle distance in metres, written to results[0].</summary>
        public static void DistanceBetween(double startLatitude, double startLongitude, double endLatitude, double endLongitude, float[] results)
        {
            // This uses the haversine formula on a sphere of radius 6,371 km, so one degree of
            // latitude gives about 111,195 m. Android works on the WGS84 ellipsoid, so its values
            // differ slightly. Android also writes the initial and final bearings to results[1]
            // and results[2] when the array is long enough, which this stub never does.
            const double EarthRadiusMeters = 6371000;
            var lat1 = startLatitude * Math.PI / 180;
            var lat2 = endLatitude * Math.PI / 180;
            var deltaLat = lat2 - lat1;
            var deltaLon = (endLongitude - startLongitude) * Math.PI / 180;
            var a = (Math.Sin(deltaLat / 2) * Math.Sin(deltaLat / 2))
                + (Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(deltaLon / 2) * Math.Sin(deltaLon / 2));
            results[0] = (float)(EarthRadiusMeters * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
        }
    }
}

namespace Android.Hardware.Camera2
{
    /// <summary>The stand-in device has no camera.</summary>
    public class CameraManager : Java.Lang.Object
    {
        public string[] GetCameraIdList()
        {
            return new string[0];
        }

        public void SetTorchMode(string cameraId, bool enabled)
        {
        }
    }

    public class CameraAccessException : Java.Lang.Throwable
    {
    }
}

namespace Android.Webkit
{
    public enum ClientError
    {
        Unknown = -1,
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool AllowFileAccess { get; set; }

        public bool AllowFileAccessFromFileURLs { get; set; }

        public bool AllowUniversalAccessFromFileURLs { get; set; }

        public bool DomStorageEnabled { get; set; }

        public bool JavaScriptEnabled { get; set; }
    }

    /// <summary>
    /// A web view; it loads nothing on the stand-in but the store's card entry form, which CardEntryForm stands
    /// in for: the scripts the app runs go to the form, and the addresses the form goes to are offered to the
    /// client (ShouldOverrideUrlLoading).
    /// </summary>
    public class WebView : ViewGroup
    {
        private WebViewClient client;
        private CardEntryForm cardEntryForm;

        public WebView(Context context)
            : base(context)
        {
        }

        public WebView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public WebView(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
        }

        protected WebView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public void SetWebViewClient(WebViewClient client)
        {
            this.client = client;
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            // resultCallback is never called here, whereas Android hands it the script's result.
            this.cardEntryForm?.Run(script);
        }

        public void LoadUrl(string url)
        {
            this.cardEntryForm = CardEntryForm.IsAt(url) ? new CardEntryForm(url, address => this.client?.ShouldOverrideUrlLoading(this, address)) : null;
            if (this.cardEntryForm != null)
            {
                this.client?.OnPageFinished(this, url);
            }
        }

        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
        }
    }
}
