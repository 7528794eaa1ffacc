namespace Jalnotec.Commerce.API.Services.Interfaces
{
    /// <summary>
    /// Device service: key/value storage for secrets (credentials).
    /// </summary>
    public interface ISecureStorageService
    {
        bool Save(string key, string value);

        string Load(string key);

        bool Remove(string key);

        bool ClearAll();
    }
}
