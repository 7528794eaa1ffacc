/*
 * Checks the app's language as chosen on the settings screen and through the localization service.
 * Texts on the languages, shop, account and search screens must follow the choice, also after a
 * restart. The first test turns the harness offline to get the languages screen's offline state,
 * then back online to load the list. Its finally block switches back to en-us, so a failed
 * assertion still leaves English selected.
 */
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Account;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Search;
using Jalnotec.Commerce.Core.ViewModels.Settings;
using Jalnotec.Commerce.Core.ViewModels.Shop;
using Jalnotec.Commerce.Core.ViewModels.Widgets;
using Xunit;
using static JalnotecCommerce.Tests.AccountTests;

namespace JalnotecCommerce.Tests
{
    /// <summary>Settings and the app's language, also on the next start.</summary>
    [Collection("App")]
    public class SettingsTests
    {
        /// <summary>
        /// Offline, the languages screen must show its offline message and no list. Once reloaded
        /// online, choosing es-mx must select it and translate this screen's title and the shop
        /// header.
        /// </summary>
        [Fact]
        public async Task SettingsChangeTheLanguageOnceOnlineAndTheTextsFollow()
        {
            var app = await StartAtMain();
            var settings = await OpenSettings(app);
            var languagesRow = settings.DataSource.SectionViewModels.First().Cells.OfType<DefaultMenuOptionViewModel>().Single(c => c.PrimaryText == "Languages");

            app.Online = false;
            await Run(languagesRow.ActionLink);
            var languages = app.Current<LanguagesViewModel>();
            Assert.True(languages.ShowOfflineMessage);
            Assert.Null(languages.Languages);

            app.Online = true;
            languages.ReloadLanguagesCommand.Execute();
            await AppHarness.Until(() => languages.Languages != null);
            try
            {
                // Run passes the chosen language item as the command's parameter.
                await Run(languages.SelectLanguageCommand, languages.Languages.Single(l => l.Language.LanguageCode == "es-mx"));
                Assert.True(languages.Languages.Single(l => l.Language.LanguageCode == "es-mx").IsSelected);
                Assert.Equal("Idiomas", languages.Title);

                app.Resolve<IPlatformService>().ShowTab(TabIndex.Shop);
                await AppHarness.Until(() => app.Shown<ShopViewModel>()?.DataSource.OfType<HeaderWidgetViewModel>().FirstOrDefault()?.Title == "Bienvenido");
            }
            finally
            {
                // Runs even when an assertion above fails, so English is always selected again.
                await Run(languages.SelectLanguageCommand, languages.Languages.Single(l => l.Language.LanguageCode == "en-us"));
            }
            Assert.Equal("Languages", languages.Title);
        }

        [Fact]
        public async Task TheLanguageChosenIsTheStoreSessionsOnTheNextStart()
        {
            var app = await StartAtMain();
            var spanish = (await app.Resolve<IWebsiteService>().GetLanguages()).Languages.Single(l => l.LanguageCode == "es-mx");
            // ChangeLanguage must report success before the restart, since the next start is meant
            // to find the choice.
            Assert.True(await app.Resolve<ILocalizationService>().ChangeLanguage(spanish));

            var next = await app.Restart();
            await AppHarness.Until(() => next.Current<MainViewModel>() != null);
            var account = await OpenAccount(next);
            // The user is not signed in here, so the account header's not-signed-in text shows
            // whether Spanish was kept.
            await AppHarness.Until(() => account.HeaderViewModel.NotSignedInfoText == "Inicie sesión para ver sus pedidos, listas y cotizaciones.");
            next.Current<MainViewModel>().ShowSearch((int)TabIndex.Search);
            await AppHarness.Until(() => next.Current<SearchLandingViewModel>()?.DataSource.OfType<SearchHistoryWidgetViewModel>().SingleOrDefault()?.Title == "Búsquedas recientes");
        }
    }
}
