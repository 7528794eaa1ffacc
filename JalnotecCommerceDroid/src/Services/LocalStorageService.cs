namespace Jalnotec.Commerce.Droid.Services
{
    using Android.App;
    using Android.Content;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Plain key/value preferences kept in the app's private shared preferences, so values saved
    /// in one run are found in the next.
    /// </summary>
    public class LocalStorageService : ILocalStorageService
    {
        private const string PreferencesName = "Jalnotec.Commerce.LocalStorage";

        /// <summary>
        /// Looked up on every call through the application context, so the service holds no state
        /// of its own and any instance sees the same values.
        /// </summary>
        private static ISharedPreferences Preferences => Application.Context.GetSharedPreferences(PreferencesName, FileCreationMode.Private);

        public void Save(string key, string value)
        {
            Preferences.Edit().PutString(key, value).Commit();
        }

        public void Save(string key, int value)
        {
            Preferences.Edit().PutInt(key, value).Commit();
        }

        public string Load(string key)
        {
            return Preferences.GetString(key, null);
        }

        public int LoadInt(string key)
        {
            return Preferences.GetInt(key, 0);
        }

        public bool Remove(string key)
        {
            return Preferences.Edit().Remove(key).Commit();
        }

        public bool ClearAll()
        {
            return Preferences.Edit().Clear().Commit();
        }
    }
}
