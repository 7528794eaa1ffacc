// Settings area of the CommerceServer stand-in: the store's settings from seed/settings.json.
// Setting the environment variable COMMERCESERVER_SIGNIN_REQUIRED=1 (or the seed's
// signInRequiredToBrowse) makes the store require sign-in to browse.
using System;
using Jalnotec.Commerce.API.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace CommerceServer
{
    public class SettingsSeed
    {
        public bool SignInRequiredToBrowse { get; set; }

        public SettingsCollection SettingsCollection { get; set; }
    }

    public class SettingsStore
    {
        public const string SignInRequiredVariable = "COMMERCESERVER_SIGNIN_REQUIRED";

        public SettingsStore(SettingsSeed seed)
        {
            Settings = new SettingsModel { SettingsCollection = seed?.SettingsCollection ?? new SettingsCollection() };
            Settings.SettingsCollection.ProductSettings ??= new ProductSettings { StorefrontAccess = StorefrontAccessConstants.NoSignInRequired };
            if ((seed?.SignInRequiredToBrowse ?? false) || Environment.GetEnvironmentVariable(SignInRequiredVariable) == "1")
            {
                Settings.SettingsCollection.ProductSettings.StorefrontAccess = StorefrontAccessConstants.SignInRequiredToBrowse;
            }
        }

        public SettingsModel Settings { get; }

        /// <summary>Whether only signed-in users may browse the store.</summary>
        public bool SignInRequiredToBrowse => Settings.SettingsCollection.ProductSettings.StorefrontAccess == StorefrontAccessConstants.SignInRequiredToBrowse;
    }

    public static class SettingsEndpoints
    {
        public static void Register(IServiceCollection services, string seedDirectory)
        {
            services.AddSingleton(new SettingsStore(Json.Load<SettingsSeed>(seedDirectory, "settings.json")));
        }

        public static void Map(WebApplication app)
        {
            app.MapGet("/api/v1/settings", (SettingsStore store) => Json.Ok(store.Settings));
        }
    }
}
