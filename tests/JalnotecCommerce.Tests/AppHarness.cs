using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.Hardware.Biometrics;
using Android.Net;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.Fragment.App;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.Menu;
using Jalnotec.Commerce.Droid.Services;
using Jalnotec.Commerce.Example;
using Microsoft.AspNetCore.Builder;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Views;
using Xunit;
using Xunit.Sdk;

[assembly: JalnotecCommerce.Tests.OnUiThread]

namespace JalnotecCommerce.Tests
{
    /// <summary>
    /// Starts the app as Android does, through example/'s Device on the Android stand-in, with the
    /// device services Setup registers. Each new harness is a fresh install: its
    /// own data folder, and the stand-in device's settings back at their defaults. The CommerceServer
    /// stand-in runs in the test process on a free loopback port.
    /// </summary>
    public sealed class AppHarness : IDisposable
    {
        private static readonly object ServerLock = new object();
        private static readonly string DataRoot = Path.Combine(AppContext.BaseDirectory, "android-standin-data", Environment.ProcessId.ToString());
        private static int dataFolders;
        private static WebApplication server;
        private static string signInRequiredUrl;
        private static AppHarness previous;

        private static readonly FieldInfo MenuField = typeof(PlatformService).GetField("sortMenuData", BindingFlags.NonPublic | BindingFlags.Instance);

        static AppHarness()
        {
            WatchDevice();
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => DeleteFolder(DataRoot);
        }

        /// <summary>A fresh install on a stand-in device with its default settings.</summary>
        public AppHarness()
            : this(Path.Combine(DataRoot, Interlocked.Increment(ref dataFolders).ToString()))
        {
            ConnectivityManager.Connected = true;
            BiometricManager.Enrolled = false;
            BiometricPrompt.FingerMatches = false;
            Context.PermissionsGranted = true;
            FusedLocationProviderClient.DeviceLocation = null;
            Intent.LastStarted = null;
            CardEntryForm.AcceptedCardNumber = null;
            CardEntryForm.AcceptedSecurityCode = null;
        }

        private AppHarness(string dataFolder)
        {
            this.DataFolder = dataFolder;
        }

        public static string ServerUrl { get; private set; }

        /// <summary>The app's data folder (Android.App.Application.DataDirectory while it runs).</summary>
        public string DataFolder { get; }

        /// <summary>
        /// Values the app finds in its local storage when it starts: Start saves them through the
        /// app's LocalStorageService. Later reads go through that service.
        /// </summary>
        public Dictionary<string, string> LocalStorage { get; } = new Dictionary<string, string>();

        public List<string> Alerts { get; } = new List<string>();

        /// <summary>The stand-in device's network connection.</summary>
        public bool Online
        {
            get => ConnectivityManager.Connected;
            set => ConnectivityManager.Connected = value;
        }

        /// <summary>The answer the user gives to DisplayAlertAsync's confirmations.</summary>
        public AlertAction AlertAnswer { get; set; } = AlertAction.Ok;

        /// <summary>Overflow menus shown through DisplayToolMenu.</summary>
        public List<IToolMenu> Menus { get; } = new List<IToolMenu>();

        /// <summary>
        /// The stand-in device has a fingerprint sensor: any option but None enrols a fingerprint,
        /// which the app offers as TouchID.
        /// </summary>
        public DeviceAuthenticationOption AuthenticationOption
        {
            get => BiometricManager.Enrolled ? DeviceAuthenticationOption.TouchID : DeviceAuthenticationOption.None;
            set => BiometricManager.Enrolled = value != DeviceAuthenticationOption.None;
        }

        /// <summary>What the device's biometric prompt answers: whether the user's finger matches.</summary>
        public bool BiometricAnswer
        {
            get => BiometricPrompt.FingerMatches;
            set => BiometricPrompt.FingerMatches = value;
        }

        public MvxNavigationService Navigation { get; private set; }

        public static void EnsureServer()
        {
            lock (ServerLock)
            {
                if (server != null)
                {
                    return;
                }
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                ServerUrl = $"http://127.0.0.1:{port}";
                server = CommerceServer.Server.Build(ServerUrl);
                server.StartAsync().GetAwaiter().GetResult();
            }
        }

        /// <summary>A second store on its own port whose settings require sign-in to browse.</summary>
        public static string StartSignInRequiredServer()
        {
            lock (ServerLock)
            {
                if (signInRequiredUrl == null)
                {
                    var listener = new TcpListener(IPAddress.Loopback, 0);
                    listener.Start();
                    var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                    listener.Stop();
                    signInRequiredUrl = $"http://127.0.0.1:{port}";
                    Environment.SetEnvironmentVariable("COMMERCESERVER_SIGNIN_REQUIRED", "1");
                    var second = CommerceServer.Server.Build(signInRequiredUrl);
                    Environment.SetEnvironmentVariable("COMMERCESERVER_SIGNIN_REQUIRED", null);
                    second.StartAsync().GetAwaiter().GetResult();
                }
                return signInRequiredUrl;
            }
        }

        /// <summary>
        /// Starts the app as Android does, through the start (example/'s Device): MainApplication, then the
        /// launcher activity SplashScreen, whose setup runs Setup, CoreApp.Initialize and AppStart.
        /// </summary>
        public async Task<AppHarness> Start()
        {
            // On to the UI thread, where the device creates the Application.
            await Task.Yield();
            EnsureServer();
            // The previous test's screens may still be loading in the background; they resolve
            // services through the shared container, so they finish before it is replaced.
            for (var waited = 0; previous != null && !previous.Idle() && waited < 5000; waited += 20)
            {
                await Task.Delay(20);
            }
            if (previous != null && previous.DataFolder != this.DataFolder)
            {
                DeleteFolder(previous.DataFolder);
            }
            previous = this;
            Application.DataDirectory = this.DataFolder;
            var localStorage = new LocalStorageService();
            foreach (var seed in this.LocalStorage)
            {
                localStorage.Save(seed.Key, seed.Value);
            }

            // A new process: the setup runs again.
            MvxAndroidSetup.Reset();
            new Device().Start();
            this.Navigation = (MvxNavigationService)Mvx.IoCProvider.Resolve<IMvxNavigationService>();
            return this;
        }

        /// <summary>Starts the app again on the same data folder, as the next launch on the same device does.</summary>
        public Task<AppHarness> Restart()
        {
            return new AppHarness(this.DataFolder).Start();
        }

        /// <summary>Signs in through the API, and loads the user's session, as a job that needs a signed-in user would find it.</summary>
        public async Task SignIn(string userName = "buyer1", string password = "Password1")
        {
            var (success, _) = await this.Resolve<IAuthenticationService>().LogInAsync(userName, password);
            Assert.True(success, "sign-in failed");
            await this.Resolve<ISessionService>().GetCurrentSession();
        }

        private static void DeleteFolder(string folder)
        {
            try
            {
                Directory.Delete(folder, true);
            }
            catch (IOException)
            {
            }
        }

        private bool Idle()
        {
            return this.Navigation.OpenViewModels.All(vm => !Busy(vm)
                && ((vm.GetType().GetProperty("DataSource")?.GetValue(vm) as System.Collections.IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
                    .All(widget => !Busy(widget.GetType().GetProperty("ProductSelectionViewModel")?.GetValue(widget))));
        }

        private static bool Busy(object viewModel) => viewModel?.GetType().GetProperty("IsLoading")?.GetValue(viewModel) is true;

        /// <summary>
        /// The view model navigated to last, or the one of the activity that hosts it (a tab fragment is shown in
        /// MainActivity, as its view's presentation attribute says).
        /// </summary>
        public T Current<T>() where T : class
        {
            var top = this.Navigation.CurrentViewModel;
            if (top is T current)
            {
                return current;
            }
            var host = top == null ? null : this.Resolve<IMvxViewsContainer>().GetViewType(top.GetType())
                .GetCustomAttributes(true).OfType<MvxFragmentPresentationAttribute>().FirstOrDefault()?.ActivityHostViewModelType;
            return host == null ? null : this.Navigation.OpenViewModels.LastOrDefault(viewModel => viewModel.GetType() == host) as T;
        }

        public T Resolve<T>() where T : class => Mvx.IoCProvider.Resolve<T>();

        /// <summary>Whether the activity on top shows a view of that type (a list's laid-out rows included).</summary>
        public bool Shows<TView>() where TView : View => Shows<TView>(this.Resolve<IMvxAndroidCurrentTopActivity>().Activity?.Window.DecorView);

        private static bool Shows<TView>(View view) where TView : View
        {
            var group = view as ViewGroup;
            return view is TView || Enumerable.Range(0, group?.ChildCount ?? 0).Any(index => Shows<TView>(group.GetChildAt(index)));
        }

        /// <summary>What the device shows: the view model of the view fragment placed last in the activity on top, else the activity's.</summary>
        public T Shown<T>() where T : class
        {
            var top = this.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            var fragment = (top as FragmentActivity)?.SupportFragmentManager.Fragments.OfType<IMvxView>().LastOrDefault();
            return (fragment ?? top as IMvxView)?.ViewModel as T;
        }

        /// <summary>
        /// The app's platform service shows alerts as dialogs, toasts and popup menus on the stand-in device: the
        /// started harness records their messages in Alerts and the tool menus in Menus, and answers a dialog
        /// with buttons (DisplayAlertAsync's confirmation) as AlertAnswer says; a dialog with its own view (a
        /// text field, the loading indicator) stays open.
        /// </summary>
        private static void WatchDevice()
        {
            AlertDialog.Shown += dialog =>
            {
                var app = previous;
                if (app == null)
                {
                    return;
                }
                if (dialog.Message != null)
                {
                    app.Alerts.Add(dialog.Message);
                }
                if (dialog.View == null && dialog.ButtonTexts.ContainsKey(DialogButtonType.Positive))
                {
                    var cancel = app.AlertAnswer == AlertAction.Cancel && dialog.ButtonTexts.ContainsKey(DialogButtonType.Neutral);
                    dialog.Press(cancel ? DialogButtonType.Neutral : DialogButtonType.Positive);
                }
            };
            Toast.Shown += text => previous?.Alerts.Add(text);
            PopupMenu.Shown += popup =>
            {
                // The platform service keeps the menu it shows until an item is tapped.
                if (previous != null && Mvx.IoCProvider.Resolve<IPlatformService>() is PlatformService platform)
                {
                    previous.Menus.Add((IToolMenu)MenuField.GetValue(platform));
                }
            };
        }

        /// <summary>Waits until the condition holds, for screens that load in the background.</summary>
        public static async Task Until(Func<bool> condition, int milliseconds = 5000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                await Task.Delay(20);
            }
            Assert.True(condition(), "condition not reached in time");
        }

        public void Dispose()
        {
        }
    }

    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection
    {
    }

    /// <summary>
    /// Every test goes on, from its first await, on the app's UI thread (Android's main looper): one thread for
    /// all tests that runs what is posted to it in turn, so the app's awaits come back to it as on a device.
    /// </summary>
    public sealed class OnUiThreadAttribute : BeforeAfterTestAttribute
    {
        private static readonly UiLoop UiThread = StartUiThread();

        public override void Before(MethodInfo methodUnderTest)
        {
            SynchronizationContext.SetSynchronizationContext(UiThread);
        }

        public override void After(MethodInfo methodUnderTest)
        {
            SynchronizationContext.SetSynchronizationContext(null);
        }

        private static UiLoop StartUiThread()
        {
            UiLoop loop = null;
            using (var ready = new ManualResetEventSlim())
            {
                new Thread(() =>
                {
                    loop = new UiLoop();
                    SynchronizationContext.SetSynchronizationContext(loop);
                    ready.Set();
                    while (true)
                    {
                        loop.RunPending(Timeout.Infinite);
                    }
                }) { IsBackground = true, Name = "UI thread" }.Start();
                ready.Wait();
            }
            return loop;
        }
    }
}
