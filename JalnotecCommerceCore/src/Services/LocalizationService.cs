namespace Jalnotec.Commerce.Core.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.Core.Services.Constants;
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using Newtonsoft.Json;

    /// <summary>
    /// Holds the language the user chose and the translations of the app's fixed texts into it.
    /// Both are kept in local storage, so the next start shows the same language at once. The
    /// store's session carries the language too, so the store's own content follows the choice.
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        private const string CurrentLanguageKey = "CurrentLanguage";
        private const string CurrentLanguageTranslationsKey = "CurrentLanguageTranslations";

        /// <summary>
        /// Longest comma-separated keyword list sent in one translation request, so the request
        /// address stays a safe length.
        /// </summary>
        private const int MaxKeywordsLength = 1500;

        private readonly ITranslationService translationService;
        private readonly IWebsiteService websiteService;
        private readonly ISessionService sessionService;
        private readonly ILocalStorageService localStorageService;
        private readonly ITrackingService trackingService;

        private Language currentLanguage;

        public LocalizationService(
            ITranslationService translationService,
            IWebsiteService websiteService,
            ISessionService sessionService,
            ILocalStorageService localStorageService,
            ITrackingService trackingService)
        {
            this.translationService = translationService;
            this.websiteService = websiteService;
            this.sessionService = sessionService;
            this.localStorageService = localStorageService;
            this.trackingService = trackingService;

            this.RestoreSavedLanguage();
        }

        public Language GetCurrentLanguage()
        {
            return this.currentLanguage;
        }

        /// <summary>
        /// Applies the saved language, or the session's language when none was chosen, to the
        /// session and reloads its translations. A saved language the store no longer offers is
        /// dropped.
        /// </summary>
        public async Task LoadCurrentLanguage()
        {
            try
            {
                var languageCollection = await this.websiteService.GetLanguages();
                var session = this.sessionService.CurrentSession ?? await this.sessionService.GetCurrentSession();

                var language = this.currentLanguage == null
                    ? null
                    : languageCollection?.Languages?.FirstOrDefault(o => o.Id.Equals(this.currentLanguage.Id));
                language = language ?? session?.Language;

                if (language == null)
                {
                    return;
                }

                if (session?.Language != null && !session.Language.Id.Equals(language.Id))
                {
                    await this.UpdateSessionLanguage(session, language);
                }

                var translations = await this.LoadTranslations(language);
                if (translations != null)
                {
                    this.ApplyLanguage(language, translations);
                }
            }
            catch (Exception exception)
            {
                this.trackingService.TrackException(exception);
            }
        }

        /// <summary>
        /// The language is switched only when its translations load and the session accepts it;
        /// otherwise the current language stays and false is returned.
        /// </summary>
        public async Task<bool> ChangeLanguage(Language language)
        {
            if (language == null)
            {
                return false;
            }

            try
            {
                var translations = await this.LoadTranslations(language);
                if (translations == null)
                {
                    return false;
                }

                var session = this.sessionService.CurrentSession ?? await this.sessionService.GetCurrentSession();
                if (session == null || !await this.UpdateSessionLanguage(session, language))
                {
                    return false;
                }

                this.ApplyLanguage(language, translations);
                return true;
            }
            catch (Exception exception)
            {
                this.trackingService.TrackException(exception);
                return false;
            }
        }

        /// <summary>
        /// Goes back to the built-in texts, for example when the app is pointed at another store.
        /// </summary>
        public Task RemoveCurrentLanguage()
        {
            this.currentLanguage = null;
            LocalizationExtensions.SetTranslations(null);
            this.localStorageService.Remove(CurrentLanguageKey);
            this.localStorageService.Remove(CurrentLanguageTranslationsKey);

            return Task.CompletedTask;
        }

        private void RestoreSavedLanguage()
        {
            try
            {
                var languageJson = this.localStorageService.Load(CurrentLanguageKey);
                var translationsJson = this.localStorageService.Load(CurrentLanguageTranslationsKey);
                if (string.IsNullOrEmpty(languageJson) || string.IsNullOrEmpty(translationsJson))
                {
                    return;
                }

                this.currentLanguage = JsonConvert.DeserializeObject<Language>(languageJson);
                LocalizationExtensions.SetTranslations(JsonConvert.DeserializeObject<Dictionary<string, string>>(translationsJson));
            }
            catch (Exception exception)
            {
                // Unreadable saved values leave the built-in texts in place.
                this.currentLanguage = null;
                this.trackingService.TrackException(exception);
            }
        }

        /// <summary>
        /// Asks for the translations of every fixed text in batches. Null when any batch fails,
        /// so a language is never applied half translated.
        /// </summary>
        private async Task<Dictionary<string, string>> LoadTranslations(Language language)
        {
            var translations = new Dictionary<string, string>();
            var batches = LocalizationConstants.ToListQueryString(MaxKeywordsLength, typeof(LocalizationConstants.Keyword));

            foreach (var batch in batches)
            {
                var batchTranslations = await this.translationService.GetTranslations(language.LanguageCode, batch.Item1);
                if (batchTranslations == null)
                {
                    return null;
                }

                foreach (var translation in batchTranslations)
                {
                    translations[translation.Key] = translation.Value;
                }
            }

            return translations;
        }

        private async Task<bool> UpdateSessionLanguage(Session session, Language language)
        {
            // The patch goes to a clone, so the cached session is untouched if the store refuses
            // it.
            var sessionClone = session.Clone() as Session;
            sessionClone.Language = language;
            var patchResult = await this.sessionService.PatchSession(sessionClone);
            if (patchResult == null)
            {
                return false;
            }

            this.sessionService.ClearCache();
            return true;
        }

        private void ApplyLanguage(Language language, Dictionary<string, string> translations)
        {
            this.currentLanguage = language;
            LocalizationExtensions.SetTranslations(translations);
            this.localStorageService.Save(CurrentLanguageKey, JsonConvert.SerializeObject(language));
            this.localStorageService.Save(CurrentLanguageTranslationsKey, JsonConvert.SerializeObject(translations));
        }
    }
}
