/*
 * Covers how the app starts: choosing a store domain on a fresh install, reusing a stored domain
 * with preload, the sign-in-required landing page, and the shop home's content widgets. Whether a
 * test starts a bare harness or seeds LocalStorage["DomainKey"] before Start decides which path
 * runs. With nothing stored, the launch screen and domain selection come first. With a stored
 * domain, preload leads to the main screen. SignInFromLanding chains landing, sign-in and
 * bill-to/ship-to confirmation, and StartServer makes sure the harness server is up before its URL
 * is used.
 */
using System.Linq;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Account;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Categories;
using Jalnotec.Commerce.Core.ViewModels.Widgets;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Settings;
using Jalnotec.Commerce.Core.ViewModels.Shop;
using Xunit;

namespace JalnotecCommerce.Tests
{
    /// <summary>The store domain (kept from one start to the next), preload and routing, the landing page, the shop home.</summary>
    [Collection("App")]
    public class StartTests
    {
        /// <summary>
        /// A blank domain must raise one alert and keep the domain screen. An unreachable one must
        /// raise a second alert and store nothing. A valid URL must be stored and used as the host
        /// of both client services.
        /// </summary>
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
            Assert.Null(app.Resolve<ILocalStorageService>().Load("DomainKey"));

            domainSelect.Domain = AppHarness.ServerUrl + "/";
            await domainSelect.ValidateCommand.ExecuteAsync();
            // The URL is typed with a trailing slash but stored without it, so the stored value
            // equals ServerUrl exactly.
            Assert.Equal(AppHarness.ServerUrl, app.Resolve<ILocalStorageService>().Load("DomainKey"));
            Assert.Equal(AppHarness.ServerUrl, app.Resolve<IClientService>().Host);
            Assert.Equal(AppHarness.ServerUrl, app.Resolve<IAdminClientService>().Host);
            await AppHarness.Until(() => app.Current<MainViewModel>() != null);
        }

        [Fact]
        public async Task DomainPickedOnceIsFoundByTheNextStartWhichPreloads()
        {
            var app = await new AppHarness().Start();
            await app.Current<LaunchViewModel>().SignInCommand.ExecuteAsync();
            var domainSelect = app.Current<DomainSelectViewModel>();
            domainSelect.Domain = AppHarness.ServerUrl;
            await domainSelect.ValidateCommand.ExecuteAsync();
            await AppHarness.Until(() => app.Current<MainViewModel>() != null);

            // Restart starts a new harness with the stored domain, which must request preload and
            // never the launch screen.
            var next = await app.Restart();
            Assert.Contains(next.Navigation.Requests, r => r.ViewModelType == typeof(PreloadViewModel));
            Assert.DoesNotContain(next.Navigation.Requests, r => r.ViewModelType == typeof(LaunchViewModel));
            await AppHarness.Until(() => next.Current<MainViewModel>() != null);
        }

        [Fact]
        public async Task SavedDomainPreloadsIntoMainOnShopTab()
        {
            var app = new AppHarness();
            // StartServer runs only when ServerUrl is null, so the server is started at most here.
            app.LocalStorage["DomainKey"] = AppHarness.ServerUrl ?? StartServer();
            await app.Start();
            Assert.Contains(app.Navigation.Requests, r => r.ViewModelType == typeof(PreloadViewModel));
            await AppHarness.Until(() => app.Current<MainViewModel>() != null);

            app.Current<MainViewModel>().ShowShop(1);
            await AppHarness.Until(() => app.Current<ShopViewModel>() != null);
        }

        [Fact]
        public async Task SignInRequiredStoreShowsLandingPageThatLeadsToSignIn()
        {
            var app = new AppHarness();
            // This server requires sign-in, so start must stop at the landing page and never
            // request the main screen.
            app.LocalStorage["DomainKey"] = AppHarness.StartSignInRequiredServer();
            await app.Start();
            await AppHarness.Until(() => app.Current<LandingScreenViewModel>() != null);
            Assert.DoesNotContain(app.Navigation.Requests, r => r.ViewModelType == typeof(MainViewModel));

            var landing = app.Current<LandingScreenViewModel>();
            await SignInFromLanding(app, landing, "buyer1");

            // The next start preloads the signed-in user; the landing page after sign-out is made
            // over that main screen, and the next sign-in opens a new one.
            var next = await app.Restart();
            await AppHarness.Until(() => next.Current<MainViewModel>() != null);
            next.Resolve<IPlatformService>().ShowTab(TabIndex.Account);
            // The sign-out action is awaited because the account screen fills its actions after it
            // is shown.
            await AppHarness.Until(() => AccountTests.Action(next.Shown<AccountViewModel>(), ActionType.SignOut) != null);
            await AccountTests.Run(AccountTests.Action(next.Shown<AccountViewModel>(), ActionType.SignOut).SelectCommand);
            await AppHarness.Until(() => next.Shown<LandingScreenViewModel>() != null);

            await SignInFromLanding(next, next.Shown<LandingScreenViewModel>(), "shopper2");
            // The second user's greeting proves the new sign-in opened a fresh session, not the
            // signed-out one.
            await AppHarness.Until(() => next.Shown<AccountViewModel>()?.HeaderViewModel.GreetingText == "Welcome, Shay");
        }

        /// <summary>
        /// Signs in with a shared password and accepts the bill-to/ship-to screen as offered. It
        /// finishes when either the shop or the account screen shows, since sign-in can land on
        /// either one.
        /// </summary>
        private static async Task SignInFromLanding(AppHarness app, LandingScreenViewModel landing, string userName)
        {
            await landing.SignInCommand.ExecuteAsync();
            var signIn = app.Current<SignInViewModel>();
            signIn.UserName = userName;
            signIn.Password = "Password1";
            await signIn.SignInCommand.ExecuteAsync();
            // Assumes sign-in always leads to the bill-to/ship-to screen. If it does not, Current
            // returns null and this line throws.
            await app.Current<BillToShipToViewModel>().ActionButtonCommand.ExecuteAsync();
            await AppHarness.Until(() => app.Shown<ShopViewModel>() != null || app.Shown<AccountViewModel>() != null);
        }

        [Fact]
        public async Task ShopShowsTheCmsWidgetsInOrderAndAnActionOpensItsScreen()
        {
            var app = new AppHarness();
            app.LocalStorage["DomainKey"] = StartServer();
            await app.Start();
            await AppHarness.Until(() => app.Current<MainViewModel>() != null);
            app.Current<MainViewModel>().ShowShop(1);
            var shop = app.Current<ShopViewModel>();
            await AppHarness.Until(() => shop.DataSource.Count > 0);

            // The exact widget order is asserted, including two product carousels in a row.
            var kinds = shop.DataSource.Select(w => w.GetType()).ToList();
            Assert.Equal(
                new[] { typeof(HeaderWidgetViewModel), typeof(ImageCarouselWidgetViewModel), typeof(ProductCarouselWidgetViewModel), typeof(ProductCarouselWidgetViewModel), typeof(ActionsWidgetViewModel), typeof(SearchHistoryWidgetViewModel), typeof(SpacerWidgetViewModel) },
                kinds);
            Assert.Equal("Welcome", ((HeaderWidgetViewModel)shop.DataSource[0]).Title);

            var actions = shop.DataSource.OfType<ActionsWidgetViewModel>().Single();
            var categories = actions.ActionsSectionList.SelectMany(s => s.Actions).First(a => a.Type == ActionType.Categories);
            // SelectCommand is cast to the async command interface so the test can await its
            // navigation.
            await ((MvvmCross.Commands.IMvxAsyncCommand)categories.SelectCommand).ExecuteAsync();
            await AppHarness.Until(() => app.Current<TopCategoryViewModel>() != null);
        }

        /// <summary>
        /// Makes sure the harness server is running and returns its URL.
        /// </summary>
        private static string StartServer()
        {
            AppHarness.EnsureServer();
            return AppHarness.ServerUrl;
        }
    }
}
