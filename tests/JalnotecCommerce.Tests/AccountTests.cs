/*
 * Drives the account flows end to end through view models the way a user would. Each test starts
 * the app against a test server, opens screens as the bottom navigation does, runs commands, and
 * checks alerts, the current screen and the server session. AppHarness.Until waits for screens and
 * content that load asynchronously. The helpers at the end chain one screen to the next: Settings
 * opens from an Account action, and admin sign-in opens from a Settings row. Tests that change the
 * server session save it first and patch it back in finally. Because all tests are in the "App"
 * xUnit collection, they never run in parallel with each other.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.Widget;
using Jalnotec.Commerce.API.Models;
using Jalnotec.Commerce.API.Models.ContentManagement.Widgets;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels;
using Jalnotec.Commerce.Core.ViewModels.Account;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation;
using Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Selection;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Core.ViewModels.Settings;
using Jalnotec.Commerce.Core.ViewModels.Settings.AdminLogin;
using Jalnotec.Commerce.Core.ViewModels.Shop;
using Jalnotec.Commerce.Core.ViewModels.Widgets;
using Jalnotec.Commerce.Droid;
using MvvmCross.Commands;
using Xunit;

namespace JalnotecCommerce.Tests
{
    /// <summary>Sign-in, biometric opt-in, password reset, bill-to/ship-to, sign-out, admin content mode, the account tab.</summary>
    [Collection("App")]
    public class AccountTests
    {
        /// <summary>
        /// A wrong password must leave the same SignInViewModel current and raise an alert. The
        /// right one must move on to BillToShipToViewModel, whose address cells show the session's
        /// bill-to and ship-to.
        /// </summary>
        [Fact]
        public async Task SignInFromAccountTabRefusesWrongPasswordThenConfirmsCustomerAndReturnsToAccount()
        {
            var app = await StartAtMain();
            var signIn = await OpenSignIn(app);
            signIn.UserName = "buyer1";
            signIn.Password = "wrong";
            await signIn.SignInCommand.ExecuteAsync();
            Assert.Equal("Incorrect user name or password.", app.Alerts.Last());
            Assert.Same(signIn, app.Current<SignInViewModel>());

            signIn.Password = "Password1";
            await signIn.SignInCommand.ExecuteAsync();
            var billToShipTo = app.Current<BillToShipToViewModel>();
            var session = app.Resolve<ISessionService>().CurrentSession;
            Assert.Equal("buyer1", session.UserName);
            // The first OptionalAddressViewModel cell is taken as the bill-to and the last as the
            // ship-to. If the order differs, the casts of Address throw InvalidCastException and
            // the test fails.
            Assert.Equal(session.BillTo.Id, ((BillTo)Addresses(billToShipTo).First().Address).Id);
            Assert.Equal(session.ShipTo.Id, ((ShipTo)Addresses(billToShipTo).Last().Address).Id);

            // Confirming the customer should return navigation to Account. The tab is then
            // reopened so its header is read after it has been rebuilt for the signed-in user.
            await billToShipTo.ActionButtonCommand.ExecuteAsync();
            await AppHarness.Until(() => app.Navigation.CurrentViewModel is AccountViewModel);
            var account = await OpenAccount(app);
            Assert.True(account.HeaderViewModel.IsAuthenticated);
            Assert.Equal("Welcome, Bea", account.HeaderViewModel.GreetingText);
        }

        [Fact]
        public async Task BiometricOptInUsesTheDeviceAnswerAndThenSignsInWithoutPassword()
        {
            var app = await StartAtMain();
            app.AuthenticationOption = DeviceAuthenticationOption.TouchID;
            // A false device answer makes the first EnableAction fail with the "Authentication
            // failed." alert and leaves the switch off.
            app.BiometricAnswer = false;
            var signIn = await OpenSignIn(app);
            signIn.UserName = "buyer1";
            signIn.Password = "Password1";
            await signIn.SignInCommand.ExecuteAsync();
            var optIn = app.Current<SignInBiometricViewModel>();

            await optIn.EnableAction.ExecuteAsync();
            Assert.Equal("Authentication failed.", app.Alerts.Last());
            Assert.False(optIn.IsEnabled);

            app.BiometricAnswer = true;
            await optIn.EnableAction.ExecuteAsync();
            Assert.True(optIn.IsEnabled);
            // Once the device has accepted, the button reads "Continue", so the third EnableAction
            // goes on to the customer choice instead of prompting again.
            Assert.Equal("Continue", optIn.EnableButtonTitle);
            await optIn.EnableAction.ExecuteAsync();
            var afterOptIn = app.Current<BillToShipToViewModel>();
            Assert.NotNull(afterOptIn);

            // The test expects the credentials saved by the opt-in to outlive this sign-out, so
            // the next sign-in screen can use them.
            await app.Resolve<IAuthenticationService>().LogoutAsync(false);
            // With credentials stored, the sign-in screen asks for the finger as soon as it appears.
            await OpenSignIn(app);
            // The pattern always binds next. The check against afterOptIn makes the wait require a
            // new BillToShipToViewModel, so the screen left over from the first sign-in cannot
            // satisfy it.
            await AppHarness.Until(() => app.Current<BillToShipToViewModel>() is var next && next != null && next != afterOptIn);
            Assert.True(await app.Resolve<IAuthenticationService>().IsAuthenticatedAsync());
        }

        [Fact]
        public async Task SettingsBiometricSwitchChecksThePasswordWithTheStoreBeforeTheDevice()
        {
            var app = await StartAtMain();
            app.AuthenticationOption = DeviceAuthenticationOption.TouchID;
            app.BiometricAnswer = true;
            await app.SignIn();
            await app.Resolve<ISessionService>().GetCurrentSession();
            var settings = await OpenSettings(app);
            // Single() requires exactly one switch cell in all the Settings sections, and throws
            // if there are none or several.
            var biometric = settings.DataSource.SectionViewModels.SelectMany(g => g.Cells).OfType<SettingsSwitchItemViewModel>().Single();
            Assert.False(biometric.IsEnabled);

            // Execute returns at once. The password prompt is answered through the dialog, and the
            // result is awaited by waiting on the alert or on IsEnabled.
            biometric.ActionLink.Execute(null);
            AnswerPasswordPrompt("wrong");
            // This alert text differs from the sign-in screen's ("Incorrect user name or
            // password."), and the comparison is exact.
            await AppHarness.Until(() => app.Alerts.LastOrDefault() == "Incorrect Login or Password.");
            Assert.False(biometric.IsEnabled);

            biometric.ActionLink.Execute(null);
            AnswerPasswordPrompt("Password1");
            await AppHarness.Until(() => biometric.IsEnabled);
            Assert.True(app.Resolve<IBiometricAuthenticationService>().HasStoredCredentialsForCurrentDomain());

            // Turning the switch off needs no prompt: IsEnabled is checked right after Execute,
            // and the stored credentials must be gone too.
            biometric.ActionLink.Execute(null);
            Assert.False(biometric.IsEnabled);
            Assert.False(app.Resolve<IBiometricAuthenticationService>().HasStoredCredentialsForCurrentDomain());
        }

        [Fact]
        public async Task ResetPasswordRefusesAnEmptyUserNameThenSendsTheRequest()
        {
            var app = await StartAtMain();
            var signIn = await OpenSignIn(app);
            await signIn.ResetPasswordCommand.ExecuteAsync();
            var reset = app.Current<ResetPasswordViewModel>();

            // Whitespace alone counts as empty. The button is disabled, and running the command
            // anyway shows no alert and keeps the same screen.
            reset.UserName = "  ";
            Assert.False(reset.IsSubmitButtonEnabled);
            await reset.SubmitCommand.ExecuteAsync();
            Assert.Empty(app.Alerts);
            Assert.Same(reset, app.Current<ResetPasswordViewModel>());

            reset.UserName = "buyer1";
            await reset.SubmitCommand.ExecuteAsync();
            // On success the alert is shown and navigation returns to the same SignInViewModel
            // instance that opened the reset screen.
            Assert.StartsWith("If an account matches the username entered", app.Alerts.Last());
            Assert.Same(signIn, app.Current<SignInViewModel>());
        }

        [Fact]
        public async Task ChangeCustomerActionChangesBillToAndShipToOfTheServerSession()
        {
            var app = await StartAtMain();
            await app.SignIn("salesrep1");
            var sessions = app.Resolve<ISessionService>();
            // The session is saved before any change so finally can patch it back. Otherwise later
            // tests in the collection would start with this test's customer.
            var before = await sessions.GetCurrentSession();
            try
            {
                var account = await OpenAccount(app);
                var billToShipTo = await ChangeCustomer(app, account);
                Assert.True(billToShipTo.HasBackButton);

                // The command is started without awaiting it, because the test must pick an
                // address on the selecting screen while that screen is open; the task is awaited
                // after the pick.
                var picking = billToShipTo.SelectBillToCommand.ExecuteAsync();
                var billTos = await Loaded<BillToAddressSelectingViewModel>(app);
                // The first unselected row is a bill-to other than the session's current one.
                var otherBillTo = (BillTo)billTos.ModelList.First(c => !c.IsSelected).Address;
                await Run(billTos.SelectAddressCommand, billTos.ModelList.First(c => !c.IsSelected));
                await picking;
                // After a new bill-to is chosen, the test expects the action button to be disabled
                // and running it anyway to keep the same screen.
                Assert.False(billToShipTo.IsActionButtonEnabled);
                await billToShipTo.ActionButtonCommand.ExecuteAsync();
                Assert.Same(billToShipTo, app.Current<BillToShipToViewModel>());

                picking = billToShipTo.SelectShipToCommand.ExecuteAsync();
                var shipTos = await Loaded<ShipToAddressSelectingViewModel>(app);
                var shipTo = (ShipTo)shipTos.ModelList.Last().Address;
                await Run(shipTos.SelectAddressCommand, shipTos.ModelList.Last());
                await picking;
                await billToShipTo.ActionButtonCommand.ExecuteAsync();
                // Confirming with a ship-to chosen closes the screen, so no BillToShipToViewModel
                // is current.
                Assert.Null(app.Current<BillToShipToViewModel>());

                // The cache is cleared so the next GetCurrentSession reflects what the server
                // stored, not the copy read before the change.
                sessions.ClearCache();
                var after = await sessions.GetCurrentSession();
                Assert.Equal(otherBillTo.Id, after.BillTo.Id);
                Assert.Equal(shipTo.Id, after.ShipTo.Id);
            }
            finally
            {
                await sessions.PatchSession(before);
            }
        }

        [Fact]
        public async Task ChangeCustomerToPickUpStoresTheChosenWarehouseInTheServerSession()
        {
            var app = await StartAtMain();
            await app.SignIn();
            var sessions = app.Resolve<ISessionService>();
            var before = await sessions.GetCurrentSession();
            try
            {
                var account = await OpenAccount(app);
                var billToShipTo = await ChangeCustomer(app, account);
                // The single radio-options cell is the fulfillment choice; the test expects
                // running its link to select pick-up before a location is chosen.
                var fulfillment = billToShipTo.Sections.SectionViewModels.SelectMany(g => g.Cells).OfType<RadioOptionsCellViewModel>().Single();
                await Run(fulfillment.ActionLink);

                var picking = billToShipTo.SelectPickUpLocationCommand.ExecuteAsync();
                // The finder is current as soon as the command starts, and its first load must
                // finish before a search is run.
                var finder = app.Current<PickUpLocationFinderViewModel>();
                await AppHarness.Until(() => !finder.IsLoading);
                await finder.SearchPickUpLocationCommand.ExecuteAsync("Denver");
                var west = finder.PickUpLocationViewModels.First();
                Assert.Equal("WEST", west.Warehouse.Name);
                // Selecting only marks the row. ChangePickUpLocationCommand confirms the choice
                // and returns, which completes the picking task awaited next.
                finder.SelectPickUpLocationCommand.Execute(west);
                await finder.ChangePickUpLocationCommand.ExecuteAsync();
                await picking;
                await billToShipTo.ActionButtonCommand.ExecuteAsync();

                sessions.ClearCache();
                var after = await sessions.GetCurrentSession();
                Assert.Equal("PickUp", after.FulfillmentMethod);
                Assert.Equal("WEST", after.PickUpWarehouse.Name);
            }
            finally
            {
                before.FulfillmentMethod = "Ship";
                await sessions.PatchSession(before);
            }
        }

        [Fact]
        public async Task RestrictedSignInCancelledAtTheCustomerChoiceSignsOutAgain()
        {
            var app = new AppHarness();
            // This server requires sign-in, so the app opens at the landing screen instead of
            // Main, and StartAtMain cannot be used.
            app.LocalStorage["DomainKey"] = AppHarness.StartSignInRequiredServer();
            await app.Start();
            await AppHarness.Until(() => app.Current<LandingScreenViewModel>() != null);
            await app.Current<LandingScreenViewModel>().SignInCommand.ExecuteAsync();
            var signIn = app.Current<SignInViewModel>();
            signIn.UserName = "buyer1";
            signIn.Password = "Password1";
            await signIn.SignInCommand.ExecuteAsync();
            var billToShipTo = app.Current<BillToShipToViewModel>();
            // Without a back button, cancel is the only way out of the customer choice, and the
            // test expects it to sign the user out again.
            Assert.False(billToShipTo.HasBackButton);

            billToShipTo.CancelCommand.Execute();
            await AppHarness.Until(() => app.Current<BillToShipToViewModel>() == null);
            Assert.False(await app.Resolve<IAuthenticationService>().IsAuthenticatedAsync());
        }

        [Fact]
        public async Task SignOutActionAsksFirstThenSignsOutAndDropsTheSignedInActions()
        {
            var app = await StartAtMain();
            var signIn = await OpenSignIn(app);
            signIn.UserName = "buyer1";
            signIn.Password = "Password1";
            await signIn.SignInCommand.ExecuteAsync();
            await app.Current<BillToShipToViewModel>().ActionButtonCommand.ExecuteAsync();
            // The Shop tab must show the signed-in Orders action first, so the later check proves
            // that sign-out removed it.
            app.Resolve<IPlatformService>().ShowTab(TabIndex.Shop);
            await AppHarness.Until(() => Actions(app.Shown<ShopViewModel>()).Contains(ActionType.Orders));
            // With Cancel as the alert answer, the sign-out confirmation is declined and the user
            // stays signed in.
            app.AlertAnswer = AlertAction.Cancel;
            var account = await OpenAccount(app);
            var authentication = app.Resolve<IAuthenticationService>();

            await Run(Action(account, ActionType.SignOut).SelectCommand);
            Assert.True(await authentication.IsAuthenticatedAsync());

            app.AlertAnswer = AlertAction.Ok;
            await Run(Action(account, ActionType.SignOut).SelectCommand);
            Assert.False(await authentication.IsAuthenticatedAsync());
            // Action is looked up again on each check because the page is rebuilt after sign-out.
            // A null result means Orders has gone, while Settings must still be there.
            await AppHarness.Until(() => !account.HeaderViewModel.IsAuthenticated && Action(account, ActionType.Orders) == null && Action(account, ActionType.Settings) != null);

            app.Resolve<IPlatformService>().ShowTab(TabIndex.Shop);
            // Actions returns an empty array while Shop is not yet shown, so the condition stays
            // false until the rebuilt Shop has Settings and no Orders.
            await AppHarness.Until(() => Actions(app.Shown<ShopViewModel>()).Contains(ActionType.Settings) && !Actions(app.Shown<ShopViewModel>()).Contains(ActionType.Orders));
        }

        [Fact]
        public async Task AdminSignInRefusesWrongPasswordThenSwitchesShopBetweenLiveAndPreview()
        {
            var app = await StartAtMain();
            var adminLogin = await OpenAdminLogin(app);
            adminLogin.UserName = "admin1";
            adminLogin.Password = "wrong";
            await adminLogin.SignInCommand.ExecuteAsync();
            Assert.Equal("Incorrect user name or password.", app.Alerts.Last());
            Assert.Same(adminLogin, app.Current<AdminLoginViewModel>());

            adminLogin.Password = "Password1";
            await adminLogin.SignInCommand.ExecuteAsync();
            Assert.Null(app.Current<AdminLoginViewModel>());
            await app.Current<AdminLoginAdvertisingViewModel>().ViewStorefrontCommand.ExecuteAsync();
            // Settings may not be shown yet, so the null-conditional chain yields null and "==
            // true" keeps waiting until the "Logout Admin" row appears.
            await AppHarness.Until(() => app.Shown<SettingsViewModel>()?.DataSource.SectionViewModels.SelectMany(g => g.Cells).OfType<DefaultMenuOptionViewModel>().Any(c => c.PrimaryText == "Logout Admin") == true);

            var shop = await OpenShop(app);
            await AppHarness.Until(() => shop.IsAdminToolbarVisible);
            Assert.Equal("Welcome", Header(shop));

            // Each run toggles the mode: live shows "Welcome", and preview shows "Welcome
            // (preview)" with the "Preview Mode" title. A second run goes back to live.
            await shop.SwitchContentModeCommand.ExecuteAsync();
            Assert.Equal("Welcome (preview)", Header(shop));
            Assert.Equal("Preview Mode", shop.ContentModeTitle);

            await shop.SwitchContentModeCommand.ExecuteAsync();
            Assert.Equal("Welcome", Header(shop));
        }

        [Fact]
        public async Task AdminSignOutFromSettingsPutsShopBackOnLiveContent()
        {
            var app = await StartAtMain();
            var adminLogin = await OpenAdminLogin(app);
            adminLogin.UserName = "admin1";
            adminLogin.Password = "Password1";
            await adminLogin.SignInCommand.ExecuteAsync();
            await app.Current<AdminLoginAdvertisingViewModel>().ViewStorefrontCommand.ExecuteAsync();
            var shop = await OpenShop(app);
            await AppHarness.Until(() => shop.IsAdminToolbarVisible);
            await shop.SwitchContentModeCommand.ExecuteAsync();
            Assert.Equal("Welcome (preview)", Header(shop));

            var settings = await OpenSettings(app);
            var adminLogout = settings.DataSource.SectionViewModels.SelectMany(g => g.Cells).OfType<DefaultMenuOptionViewModel>().Single(c => c.PrimaryText == "Logout Admin");
            await Run(adminLogout.ActionLink);
            // Admin sign-out must hide the toolbar and put the same shop instance back on live
            // content, even though preview was on.
            await AppHarness.Until(() => !shop.IsAdminToolbarVisible && Header(shop) == "Welcome" && shop.ContentModeTitle == "Live Mode");
        }

        [Fact]
        public async Task AccountTabShowsHeaderActionsFooterLinksAndDeveloperActionsAfterFiveTaps()
        {
            var app = await StartAtMain();
            var account = await OpenAccount(app);
            Assert.False(account.HeaderViewModel.IsAuthenticated);
            // Signed out, the account actions are exactly Settings then ViewOnWebsite, in that
            // order.
            Assert.Equal(new[] { ActionType.Settings, ActionType.ViewOnWebsite }, Actions(account));

            account.FooterViewModel.PrivacyPolicyCommand.Execute();
            // Intent.LastStarted holds the last intent started, so each footer link is checked
            // right after its command.
            Assert.Equal("http://www.example.com/privacy-policy", Android.Content.Intent.LastStarted.Data.ToString());
            account.FooterViewModel.TermsOfUseCommand.Execute();
            Assert.Equal("http://www.example.com/terms-of-use", Android.Content.Intent.LastStarted.Data.ToString());

            // Four taps change nothing. The fifth adds one widget: if Count is 3 before it, it is
            // 4 after. Five more taps bring it back to 3.
            for (var tap = 1; tap <= 4; tap++)
            {
                account.FooterViewModel.VersionTappedCommand.Execute();
            }
            var widgets = account.DataSource.Count;
            account.FooterViewModel.VersionTappedCommand.Execute();
            Assert.Equal(widgets + 1, account.DataSource.Count);
            // The developer widget is appended last; the cast throws if the last widget is
            // something else.
            var developer = (ActionsWidgetViewModel)account.DataSource.Last();
            var crashLog = developer.ActionsSectionList.Single().Actions.First();
            Assert.Equal("Post Crash Log", crashLog.Title);
            // The test expects running the crash-log action to raise an alert titled with its
            // name.
            await Run(crashLog.SelectCommand);
            Assert.Equal("Post Crash Log", app.Alerts.Last());
            for (var tap = 1; tap <= 5; tap++)
            {
                account.FooterViewModel.VersionTappedCommand.Execute();
            }
            Assert.Equal(widgets, account.DataSource.Count);
        }

        internal static async Task<AppHarness> StartAtMain()
        {
            // The shared server must exist before its URL is stored under "DomainKey"; Start is
            // called only after that, and the app is returned once Main is current.
            AppHarness.EnsureServer();
            var app = new AppHarness();
            app.LocalStorage["DomainKey"] = AppHarness.ServerUrl;
            await app.Start();
            await AppHarness.Until(() => app.Current<MainViewModel>() != null);
            return app;
        }

        /// <summary>The Account tab as the bottom navigation opens it, once its CMS actions are shown.</summary>
        internal static async Task<AccountViewModel> OpenAccount(AppHarness app)
        {
            // Several MainViewModels can be open, so the last one is used. The wait requires an
            // actions widget because the CMS content loads after the tab is shown.
            app.Navigation.OpenViewModels.OfType<MainViewModel>().Last().ShowAccount((int)TabIndex.Account);
            await AppHarness.Until(() => app.Current<AccountViewModel>()?.DataSource.OfType<ActionsWidgetViewModel>().Any() == true);
            return app.Current<AccountViewModel>();
        }

        /// <summary>The Settings screen from the account tab's action, once the view has shown it.</summary>
        internal static async Task<SettingsViewModel> OpenSettings(AppHarness app)
        {
            var account = await OpenAccount(app);
            await Run(Action(account, ActionType.Settings).SelectCommand);
            var settings = app.Current<SettingsViewModel>();
            // DataSource is null until the screen has been built, so callers get it only once it
            // is set.
            await AppHarness.Until(() => settings.DataSource != null);
            return settings;
        }

        /// <summary>The admin sign-in through its way in: Settings' "Admin Login" row, then the advertising screen's button.</summary>
        private static async Task<AdminLoginViewModel> OpenAdminLogin(AppHarness app)
        {
            var settings = await OpenSettings(app);
            // Single() throws unless exactly one "Admin Login" row exists in Settings.
            await Run(settings.DataSource.SectionViewModels.SelectMany(g => g.Cells).OfType<DefaultMenuOptionViewModel>().Single(c => c.PrimaryText == "Admin Login").ActionLink);
            await app.Current<AdminLoginAdvertisingViewModel>().AdminLoginCommand.ExecuteAsync();
            return app.Current<AdminLoginViewModel>();
        }

        private static async Task<ShopViewModel> OpenShop(AppHarness app)
        {
            // The shop is read once, just after the tab is shown; the wait then needs at least one
            // widget in its DataSource.
            app.Navigation.OpenViewModels.OfType<MainViewModel>().Last().ShowShop((int)TabIndex.Shop);
            var shop = app.Current<ShopViewModel>();
            await AppHarness.Until(() => shop.DataSource.Count > 0);
            return shop;
        }

        private static string Header(ShopViewModel shop)
        {
            // First() throws if the page has no header widget.
            return shop.DataSource.OfType<HeaderWidgetViewModel>().First().Title;
        }

        private static async Task<SignInViewModel> OpenSignIn(AppHarness app)
        {
            var account = await OpenAccount(app);
            await account.HeaderViewModel.SignInCommand.ExecuteAsync();
            return app.Current<SignInViewModel>();
        }

        internal static ActionViewModel Action(AccountViewModel account, ActionType type)
        {
            // A null account gives null, and a widget without ActionsSectionList counts as empty.
            // The result is null when no action has the type, which callers use to check that an
            // action has gone.
            return account?.DataSource.OfType<ActionsWidgetViewModel>().SelectMany(w => w.ActionsSectionList ?? Enumerable.Empty<ActionsSectionViewModel>()).SelectMany(s => s.Actions).FirstOrDefault(a => a.Type == type);
        }

        private static ActionType[] Actions(BaseDynamicContentViewModel page)
        {
            // A null page gives an empty array instead of null, so callers can call Contains while
            // a page is not shown yet.
            return page?.DataSource.OfType<ActionsWidgetViewModel>().SelectMany(w => w.ActionsSectionList ?? Enumerable.Empty<ActionsSectionViewModel>()).SelectMany(s => s.Actions).Select(a => a.Type).ToArray() ?? new ActionType[0];
        }

        private static async Task<BillToShipToViewModel> ChangeCustomer(AppHarness app, AccountViewModel account)
        {
            // The Change Customer action must exist, or Action returns null and reading
            // SelectCommand throws.
            await Run(Action(account, ActionType.ChangeCustomer).SelectCommand);
            // The view shows the sections at once; they are built again once the session's customer is loaded.
            await AppHarness.Until(() => app.Current<BillToShipToViewModel>() is BillToShipToViewModel screen && screen.Sections != null && !screen.IsLoading);
            return app.Current<BillToShipToViewModel>();
        }

        private static async Task<T> Loaded<T>(AppHarness app) where T : AddressSelectingViewModelBase
        {
            // ModelList stays null until the selecting screen's addresses are loaded.
            await AppHarness.Until(() => app.Current<T>()?.ModelList != null);
            return app.Current<T>();
        }

        private static OptionalAddressViewModel[] Addresses(BillToShipToViewModel screen)
        {
            // Cells come back in section order, so the first is the bill-to and the last is the
            // ship-to, as the sign-in test relies on.
            return screen.Sections.SectionViewModels.SelectMany(g => g.Cells).OfType<OptionalAddressViewModel>().ToArray();
        }

        /// <summary>
        /// Async commands are awaited so the test goes on only after they finish. Otherwise the
        /// command runs synchronously and a completed task is returned.
        /// </summary>
        internal static Task Run(ICommand command, object parameter = null)
        {
            if (command is IMvxAsyncCommand asyncCommand)
            {
                return asyncCommand.ExecuteAsync(parameter);
            }
            // A generic IMvxAsyncCommand<T> has a typed ExecuteAsync, so the method is found and
            // invoked by reflection with the untyped parameter.
            var typed = command.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IMvxAsyncCommand<>));
            if (typed != null)
            {
                return (Task)typed.GetMethod(nameof(IMvxAsyncCommand.ExecuteAsync)).Invoke(command, new[] { parameter });
            }
            command.Execute(parameter);
            return Task.CompletedTask;
        }

        /// <summary>Types the password into the prompt the platform service shows (a dialog with a text field) and presses its button.</summary>
        private static void AnswerPasswordPrompt(string password)
        {
            // The prompt is taken as the current AlertDialog; its editText field gets the
            // password, and the positive button submits it.
            var prompt = AlertDialog.Current;
            prompt.View.FindViewById<EditText>(Resource.Id.editText).Text = password;
            prompt.Press(DialogButtonType.Positive);
        }
    }
}
