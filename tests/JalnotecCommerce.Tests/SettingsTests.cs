using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Settings;
using Jalnotec.Commerce.Core.ViewModels.Shop;
using Jalnotec.Commerce.Core.ViewModels.Widgets;
using Xunit;
using static JalnotecCommerce.Tests.AccountTests;

namespace JalnotecCommerce.Tests
{
    /// <summary>Job 34: settings and the app's language.</summary>
    [Collection("App")]
    public class SettingsTests
    {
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
                await Run(languages.SelectLanguageCommand, languages.Languages.Single(l => l.Language.LanguageCode == "es-mx"));
                Assert.True(languages.Languages.Single(l => l.Language.LanguageCode == "es-mx").IsSelected);
                Assert.Equal("Idiomas", languages.Title);

                app.Resolve<IPlatformService>().ShowTab(TabIndex.Shop);
                await AppHarness.Until(() => app.Shown<ShopViewModel>()?.DataSource.OfType<HeaderWidgetViewModel>().FirstOrDefault()?.Title == "Bienvenido");
            }
            finally
            {
                await Run(languages.SelectLanguageCommand, languages.Languages.Single(l => l.Language.LanguageCode == "en-us"));
            }
            Assert.Equal("Languages", languages.Title);
        }
    }
}
