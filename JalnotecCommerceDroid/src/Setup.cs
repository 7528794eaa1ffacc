/*
 * Configures MvvmCross on Android for CoreApp: it adds the MvxRecyclerView assembly to the view
 * assemblies, registers Android implementations of the platform services in the IoC container,
 * installs a tabbed presenter, and maps three view models to a single fragment. MvvmCross calls
 * InitializeFirstChance before InitializeLastChance, so the Profiler Start and Stop calls in them
 * time the whole setup. Services registered lazily as singletons are shared, while those
 * registered with RegisterType get a new instance on each resolve.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Core.ViewModels.QuickOrder;
using Jalnotec.Commerce.Core.ViewModels.VMI;
using Jalnotec.Commerce.Droid.Fragments.QuickOrder;
using Jalnotec.Commerce.Droid.Presenters;
using Jalnotec.Commerce.Droid.Services;
using Jalnotec.Commerce.Droid.Services.Interfaces;
using Jalnotec.Commerce.Utils;
using MvvmCross;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Views;

namespace Jalnotec.Commerce.Droid
{
    public class Setup : MvxAndroidSetup<CoreApp>
    {
        /// <summary>
        /// Appending the MvxRecyclerView assembly lets MvvmCross resolve that control by name when
        /// it inflates layout XML.
        /// </summary>
        protected override IEnumerable<Assembly> AndroidViewAssemblies 
            => new List<Assembly>(base.AndroidViewAssemblies) { typeof(MvxRecyclerView).Assembly };

        public override IEnumerable<Assembly> GetViewAssemblies() => new List<Assembly>(base.GetViewAssemblies()) { typeof(MvxRecyclerView).Assembly };
        
        protected override void InitializeFirstChance()
        {
            // This label must match the Stop call in InitializeLastChance for the two to mark one
            // span.
            Profiler.Start($"{nameof(Droid)} > Setup > Initialize");

            // The base call runs first, so the IoC provider exists before the registrations below
            // use it.
            base.InitializeFirstChance();

            // LazyConstructAndRegisterSingleton creates the instance on the first resolve and
            // returns that same object afterwards.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IFlashlightService, FlashlightService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IGeoLocationService, GeoLocationService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IHapticFeedbackService, HapticFeedbackService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMapService, MapService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPermissionsService, PermissionsService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPhoneDialerService, PhoneDialerService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPlatformService, PlatformService>();
            // RegisterType builds a new instance on every resolve, so these services keep no state
            // between consumers.
            Mvx.IoCProvider.RegisterType<INetworkService, NetworkService>();
            Mvx.IoCProvider.RegisterType<IDeviceService, DeviceService>();
            Mvx.IoCProvider.RegisterType<ILocalStorageService, LocalStorageService>();
            Mvx.IoCProvider.RegisterType<ITrackingService, TrackingService>();
            Mvx.IoCProvider.RegisterType<ISecureStorageService, SecureStorageService>();
            Mvx.IoCProvider.RegisterType<IKeyboardService, KeyboardService>();
        }

        protected override void InitializeLastChance()
        {
            base.InitializeLastChance();

            // AppLifecycleService is registered only after the base last-chance step has finished.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAppLifecycleService, AppLifecycleService>();

            Profiler.Stop($"{nameof(Droid)} > Setup > Initialize");
        }

        /// <summary>
        /// None turns off the MvvmCross log provider.
        /// </summary>
        public override MvxLogProviderType GetDefaultLogProviderType() => MvxLogProviderType.None;

        protected override void InitializeInpcInterception() {
            base.InitializeInpcInterception();
        }

        /// <summary>
        /// The presenter receives the same assembly list, including the RecyclerView assembly.
        /// </summary>
        protected override IMvxAndroidViewPresenter CreateViewPresenter() => new TabbedAppCompatViewPresenter(AndroidViewAssemblies);

        protected override IMvxViewsContainer InitializeViewLookup(IDictionary<Type, Type> viewModelViewLookup)
        {
            // These entries are added before the base call builds the lookup, so all three view
            // models resolve to QuickOrderFragment instead of going by name convention.
            viewModelViewLookup.Add(typeof(QuickOrderViewModel), typeof(QuickOrderFragment));
            viewModelViewLookup.Add(typeof(VmiQuickCountViewModel), typeof(QuickOrderFragment));
            viewModelViewLookup.Add(typeof(VmiQuickCreateViewModel), typeof(QuickOrderFragment));
            
            return base.InitializeViewLookup(viewModelViewLookup);
        }
    }
}
