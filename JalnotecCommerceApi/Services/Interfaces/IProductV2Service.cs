namespace Jalnotec.Commerce.API.Services.Interfaces
{
    /// <summary>
    /// The second product API. The app registers it; no screen calls a member of it yet.
    /// </summary>
    public interface IProductV2Service
    {
    }
}
