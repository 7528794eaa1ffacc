using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Settings;
using Jalnotec.Commerce.Core.ViewModels.Shop;
using Xunit;

namespace JalnotecCommerce.Tests
{
    /// <summary>Jobs 1 and 2: picking the store domain, then preload and routing.</summary>
    [Collection("App")]
    public class StartTests
    {
        [Fact]
        public async Task NewInstallPicksDomainRefusingEmptyAndUnreachableOnes()
        {
            var app = await new AppHarness().Start();
            var launch = app.Current<LaunchViewModel>();
            Assert.NotNull(launch);

            await launch.SignInCommand.ExecuteAsync();
            var domainSelect = app.Current<DomainSelectViewModel>();
            Assert.NotNull(domainSelect);

            domainSelect.Domain = "  ";
            await domainSelect.ValidateCommand.ExecuteAsync();
            Assert.Single(app.Alerts);
            Assert.Same(domainSelect, app.Current<DomainSelectViewModel>());

            domainSelect.Domain = "http://127.0.0.1:1";
            await domainSelect.ValidateCommand.ExecuteAsync();
            Assert.Equal(2, app.Alerts.Count);
            Assert.False(app.LocalStorage.ContainsKey("DomainKey"));

            domainSelect.Domain = AppHarness.ServerUrl + "/";
            await domainSelect.ValidateCommand.ExecuteAsync();
            Assert.Equal(AppHarness.ServerUrl, app.LocalStorage["DomainKey"]);
            Assert.Equal(AppHarness.ServerUrl, app.Resolve<IClientService>().Host);
            Assert.Equal(AppHarness.ServerUrl, app.Resolve<IAdminClientService>().Host);
            await AppHarness.Until(() => app.Current<MainViewModel>() != null);
        }

        [Fact]
        public async Task SavedDomainPreloadsIntoMainOnShopTab()
        {
            var app = new AppHarness();
            app.LocalStorage["DomainKey"] = AppHarness.ServerUrl ?? StartServer();
            await app.Start();
            Assert.Contains(app.Navigation.Requests, r => r.ViewModelType == typeof(PreloadViewModel));
            await AppHarness.Until(() => app.Current<MainViewModel>() != null);

            app.Current<MainViewModel>().ShowShop(1);
            await AppHarness.Until(() => app.Current<ShopViewModel>() != null);
        }

        private static string StartServer()
        {
            AppHarness.EnsureServer();
            return AppHarness.ServerUrl;
        }
    }
}
