namespace Jalnotec.Commerce.API.Services.Interfaces
{
    /// <summary>
    /// Device service: whether the device has a network connection.
    /// </summary>
    public interface INetworkService
    {
        bool IsOnline();
    }
}
