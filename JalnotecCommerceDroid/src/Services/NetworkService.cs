namespace Jalnotec.Commerce.Droid.Services
{
    using Android.App;
    using Android.Content;
    using Android.Net;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Asks the device's connectivity manager whether the active network is connected.
    /// </summary>
    public class NetworkService : INetworkService
    {
        public bool IsOnline()
        {
            var connectivityManager = Application.Context.GetSystemService(Context.ConnectivityService) as ConnectivityManager;
            var networkInfo = connectivityManager?.ActiveNetworkInfo;

            // No manager or no active network both count as offline.
            return networkInfo != null && networkInfo.IsConnected;
        }
    }
}
