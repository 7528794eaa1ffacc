namespace Jalnotec.Commerce.API.Services.Interfaces
{
    /// <summary>
    /// Device service: plain key/value preferences kept between runs.
    /// </summary>
    public interface ILocalStorageService
    {
        void Save(string key, string value);

        void Save(string key, int value);

        /// <summary>The saved text, or null when the key is not saved.</summary>
        string Load(string key);

        /// <summary>The saved number, or 0 when the key is not saved.</summary>
        int LoadInt(string key);

        bool Remove(string key);

        bool ClearAll();
    }
}
