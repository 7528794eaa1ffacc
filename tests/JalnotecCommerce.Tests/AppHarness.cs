using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Xunit;

namespace JalnotecCommerce.Tests
{
    /// <summary>
    /// Builds the app the way the Android Setup does until Setup compiles: the same device-service
    /// registrations (small test-local implementations), navigation, then CoreApp.Initialize and
    /// AppStart. The CommerceServer stand-in runs in the test process on a free loopback port.
    /// </summary>
    public sealed class AppHarness : IDisposable
    {
        private static readonly object ServerLock = new object();
        private static WebApplication server;
        private static string signInRequiredUrl;
        private static AppHarness previous;

        public static string ServerUrl { get; private set; }

        public Dictionary<string, string> LocalStorage { get; } = new Dictionary<string, string>();

        public Dictionary<string, string> SecureStorage { get; } = new Dictionary<string, string>();

        public List<string> Alerts { get; } = new List<string>();

        public bool Online { get; set; } = true;

        /// <summary>The answer the user gives to DisplayAlertAsync's confirmations.</summary>
        public AlertAction AlertAnswer { get; set; } = AlertAction.Ok;

        /// <summary>Overflow menus shown through DisplayToolMenu.</summary>
        public List<IToolMenu> Menus { get; } = new List<IToolMenu>();

        public DeviceAuthenticationOption AuthenticationOption { get; set; }

        /// <summary>What the device's biometric check answers.</summary>
        public bool BiometricAnswer { get; set; }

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
            previous = this;
            Mvx.IoCProvider = new MvxIoCContainer();
            var ioc = Mvx.IoCProvider;
            this.Navigation = new MvxNavigationService(null, null);
            ioc.RegisterSingleton<IMvxNavigationService>(this.Navigation);
            ioc.RegisterSingleton<ILocalStorageService>(new DictionaryStorage(this.LocalStorage));
            ioc.RegisterSingleton<ISecureStorageService>(new DictionaryStorage(this.SecureStorage));
            ioc.RegisterSingleton<INetworkService>(Fake<INetworkService>.Create((name, args) => this.Online));
            ioc.RegisterSingleton<ITrackingService>(Fake<ITrackingService>.Create(null));
            ioc.RegisterSingleton<IDeviceService>(Fake<IDeviceService>.Create(this.OnDeviceCall));
            ioc.RegisterSingleton<IPlatformService>(Fake<IPlatformService>.Create(this.OnPlatformCall));
            ioc.RegisterSingleton<IFlashlightService>(Fake<IFlashlightService>.Create(null));
            ioc.RegisterSingleton<IGeoLocationService>(Fake<IGeoLocationService>.Create(null));
            ioc.RegisterSingleton<IHapticFeedbackService>(Fake<IHapticFeedbackService>.Create(null));
            ioc.RegisterSingleton<IMapService>(Fake<IMapService>.Create(null));
            ioc.RegisterSingleton<IPermissionsService>(Fake<IPermissionsService>.Create(null));
            ioc.RegisterSingleton<IPhoneDialerService>(Fake<IPhoneDialerService>.Create(null));
            ioc.RegisterSingleton<IKeyboardService>(Fake<IKeyboardService>.Create(null));

            var app = new CoreApp();
            app.Initialize();
            await ioc.Resolve<IMvxAppStart>().StartAsync();
            return this;
        }

        /// <summary>Signs in through the API as a job that needs a signed-in user would find it.</summary>
        public async Task SignIn(string userName = "buyer1", string password = "Password1")
        {
            var (success, _) = await this.Resolve<IAuthenticationService>().LogInAsync(userName, password);
            Assert.True(success, "sign-in failed");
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

        private object OnDeviceCall(string name, object[] args)
        {
            switch (name)
            {
                case "get_IsAndroid":
                    return true;
                case "get_AuthenticationOption":
                    return this.AuthenticationOption;
                case "BiometricAuthentication":
                    ((Action<bool>)args[0])(this.BiometricAnswer);
                    return null;
                default:
                    return null;
            }
        }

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

        private sealed class DictionaryStorage : ILocalStorageService, ISecureStorageService
        {
            private readonly Dictionary<string, string> values;

            public DictionaryStorage(Dictionary<string, string> values) => this.values = values;

            public void Save(string key, int value) => this.values[key] = value.ToString();

            void ILocalStorageService.Save(string key, string value) => this.values[key] = value;

            bool ISecureStorageService.Save(string key, string value)
            {
                this.values[key] = value;
                return true;
            }

            public string Load(string key) => this.values.TryGetValue(key, out var value) ? value : null;

            public int LoadInt(string key) => int.TryParse(this.Load(key), out var value) ? value : 0;

            public bool Remove(string key) => this.values.Remove(key);

            public bool ClearAll()
            {
                this.values.Clear();
                return true;
            }
        }
    }

    /// <summary>A test-local implementation of a device-service interface: each call goes to a handler, else returns a default.</summary>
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
