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
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Droid.Services;
using Jalnotec.Commerce.Droid.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android;
using MvvmCross.ViewModels;
using Xunit;

namespace JalnotecCommerce.Tests
{
    /// <summary>
    /// Builds the app the way the Android Setup does until Setup compiles: the Droid device services
    /// with Setup's registrations on the Android stand-in (the platform service is still a test-local
    /// one), navigation, then CoreApp.Initialize and AppStart. Each new harness is a fresh install: its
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

        static AppHarness()
        {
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

        /// <summary>Registers everything as Setup and CoreApp do, then runs AppStart.</summary>
        public async Task<AppHarness> Start()
        {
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
            Mvx.IoCProvider = new MvxIoCContainer();
            var ioc = Mvx.IoCProvider;
            this.Navigation = new MvxNavigationService(null, null);
            ioc.RegisterSingleton<IMvxNavigationService>(this.Navigation);
            // No views run here: a plain activity stands for the screen on top.
            ioc.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new MvxAndroidCurrentTopActivity { Activity = new Activity() });

            // Setup.InitializeFirstChance; Droid's PlatformService comes with a later issue.
            ioc.LazyConstructAndRegisterSingleton<IFlashlightService, FlashlightService>();
            ioc.LazyConstructAndRegisterSingleton<IGeoLocationService, GeoLocationService>();
            ioc.LazyConstructAndRegisterSingleton<IHapticFeedbackService, HapticFeedbackService>();
            ioc.LazyConstructAndRegisterSingleton<IMapService, MapService>();
            ioc.LazyConstructAndRegisterSingleton<IPermissionsService, PermissionsService>();
            ioc.LazyConstructAndRegisterSingleton<IPhoneDialerService, PhoneDialerService>();
            ioc.RegisterSingleton<IPlatformService>(Fake<IPlatformService>.Create(this.OnPlatformCall));
            ioc.RegisterType<INetworkService, NetworkService>();
            ioc.RegisterType<IDeviceService, DeviceService>();
            ioc.RegisterType<ILocalStorageService, LocalStorageService>();
            ioc.RegisterType<ITrackingService, TrackingService>();
            ioc.RegisterType<ISecureStorageService, SecureStorageService>();
            ioc.RegisterType<IKeyboardService, KeyboardService>();

            var localStorage = ioc.Resolve<ILocalStorageService>();
            foreach (var seed in this.LocalStorage)
            {
                localStorage.Save(seed.Key, seed.Value);
            }

            var app = new CoreApp();
            app.Initialize();

            // Setup.InitializeLastChance.
            ioc.LazyConstructAndRegisterSingleton<IAppLifecycleService, AppLifecycleService>();

            await ioc.Resolve<IMvxAppStart>().StartAsync();
            return this;
        }

        /// <summary>Starts the app again on the same data folder, as the next launch on the same device does.</summary>
        public Task<AppHarness> Restart()
        {
            return new AppHarness(this.DataFolder).Start();
        }

        /// <summary>Signs in through the API as a job that needs a signed-in user would find it.</summary>
        public async Task SignIn(string userName = "buyer1", string password = "Password1")
        {
            var (success, _) = await this.Resolve<IAuthenticationService>().LogInAsync(userName, password);
            Assert.True(success, "sign-in failed");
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

        public T Current<T>() where T : class => this.Navigation.CurrentViewModel as T;

        public T Resolve<T>() where T : class => Mvx.IoCProvider.Resolve<T>();

        private object OnPlatformCall(string name, object[] args)
        {
            if (name == "DisplayToolMenu")
            {
                this.Menus.Add((IToolMenu)args[0]);
                return null;
            }
            if (name.StartsWith("Display") && args.Length > 1 && args[1] is string message)
            {
                this.Alerts.Add(message);
            }
            else if (name.StartsWith("Display") && args.Length > 0 && args[0] is string toast)
            {
                this.Alerts.Add(toast);
            }
            return name == "DisplayAlertAsync" ? this.AlertAnswer : null;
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

    /// <summary>A test-local implementation of a service interface (the platform service, until Droid's comes): each call goes to a handler, else returns a default.</summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        private Func<string, object[], object> handler;

        public static T Create(Func<string, object[], object> handler)
        {
            var proxy = DispatchProxy.Create<T, Fake<T>>();
            ((Fake<T>)(object)proxy).handler = handler;
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var value = this.handler?.Invoke(targetMethod.Name, args ?? Array.Empty<object>());
            var type = targetMethod.ReturnType;
            if (type == typeof(void))
            {
                return null;
            }
            if (type == typeof(Task))
            {
                return Task.CompletedTask;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var inner = type.GetGenericArguments()[0];
                var result = value != null && inner.IsInstanceOfType(value) ? value : (inner.IsValueType ? Activator.CreateInstance(inner) : null);
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(inner).Invoke(null, new[] { result });
            }
            if (value != null && type.IsInstanceOfType(value))
            {
                return value;
            }
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }

    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection
    {
    }
}
