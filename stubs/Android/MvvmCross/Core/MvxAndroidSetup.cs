// Stands in for MvvmCross's Android setup (MvvmCross.Platforms.Android.Core): registers the framework services, runs the app's Initialize, builds the view lookup and the presenter, and starts the app.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using MvvmCross.Binding.ValueConverters;
using MvvmCross.Converters;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.Visibility;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Core
{
    /// <summary>
    /// One setup per process. MvxAndroidApplication registers the app's setup type;
    /// EnsureInitialized builds it and runs, in this order: InitializeFirstChance,
    /// InitializeInpcInterception, the app (built through IoC, registered as IMvxApplication,
    /// then its Initialize), the value converters of the app's, the setup's and MvvmCross's
    /// assemblies (registered as IMvxValueConverterLookup), the view lookup (InitializeViewLookup, registered as
    /// IMvxViewsContainer), CreateViewPresenter (registered as IMvxViewPresenter and
    /// IMvxAndroidViewPresenter), InitializeLastChance. StartApp then starts IMvxAppStart.
    /// </summary>
    public abstract class MvxAndroidSetup
    {
        private static readonly object Gate = new object();
        private static Func<MvxAndroidSetup> setupFactory;

        /// <summary>
        /// The setup that has run, or null before EnsureInitialized.
        /// </summary>
        public static MvxAndroidSetup Instance { get; private set; }

        public Context ApplicationContext { get; private set; }

        /// <summary>
        /// The assemblies whose views (and MvvmCross's) can appear in layouts; the presenter gets
        /// them too.
        /// </summary>
        protected virtual IEnumerable<Assembly> AndroidViewAssemblies =>
            new List<Assembly> { typeof(global::Android.Views.View).Assembly, typeof(MvxFrameControl).Assembly, this.GetType().Assembly }.Distinct();

        public static void RegisterSetupType<TSetup>()
            where TSetup : MvxAndroidSetup, new()
        {
            lock (Gate)
            {
                setupFactory = () => new TSetup();
            }
        }

        /// <summary>
        /// Builds the registered setup and runs it, the first time; afterwards returns the setup
        /// that ran.
        /// </summary>
        public static MvxAndroidSetup EnsureInitialized(Context applicationContext)
        {
            lock (Gate)
            {
                if (Instance == null)
                {
                    if (setupFactory == null)
                    {
                        throw new InvalidOperationException("No setup type is registered; MvxAndroidApplication<TSetup, TApplication> registers it when it is created.");
                    }

                    var setup = setupFactory();
                    setup.ApplicationContext = applicationContext;
                    setup.Initialize();
                    Instance = setup;
                }

                return Instance;
            }
        }

        /// <summary>
        /// Forgets the setup that ran and its registrations, as a new process would: the next
        /// EnsureInitialized builds and runs the registered setup again in a fresh IoC container.
        /// </summary>
        public static void Reset()
        {
            lock (Gate)
            {
                Instance = null;
                Mvx.IoCProvider = new MvxIoCContainer();
            }
        }

        /// <summary>
        /// Starts IMvxAppStart (which navigates to the first view model) unless it has started.
        /// </summary>
        public void StartApp()
        {
            var appStart = Mvx.IoCProvider.Resolve<IMvxAppStart>();
            if (!appStart.IsStarted)
            {
                appStart.Start();
            }
        }

        /// <summary>
        /// The assemblies searched for views in the view lookup: this setup's.
        /// </summary>
        public virtual IEnumerable<Assembly> GetViewAssemblies()
        {
            return new List<Assembly> { this.GetType().Assembly };
        }

        /// <summary>
        /// Read by nothing here: this stand-in writes no log.
        /// </summary>
        public virtual MvxLogProviderType GetDefaultLogProviderType()
        {
            return MvxLogProviderType.None;
        }

        /// <summary>
        /// Registers the framework's services: the current top activity, the view model loader,
        /// the navigation cache, service and serializer.
        /// </summary>
        protected virtual void InitializeFirstChance()
        {
            Mvx.IoCProvider.RegisterSingleton<IMvxAndroidCurrentTopActivity>(new MvxAndroidCurrentTopActivity());
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxViewModelLoader, MvxViewModelLoader>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxNavigationCache, MvxNavigationCache>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxNavigationService, MvxNavigationService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxNavigationSerializer, MvxNavigationSerializer>();
        }

        /// <summary>
        /// Property-change interception is not part of this stand-in; there is nothing to set up.
        /// </summary>
        protected virtual void InitializeInpcInterception()
        {
        }

        protected abstract IMvxApplication CreateApp();

        /// <summary>
        /// Maps each view found in GetViewAssemblies to its view model, then adds (over those) the
        /// entries in viewModelViewLookup. A view is a concrete IMvxView type (activity or
        /// fragment) with a view model type among the generic arguments of itself or a base type
        /// (the nearest one wins); when two views name the same view model, the first by full
        /// type name is kept.
        /// </summary>
        protected virtual IMvxViewsContainer InitializeViewLookup(IDictionary<Type, Type> viewModelViewLookup)
        {
            var container = new MvxViewsContainer();
            var views = this.GetViewAssemblies()
                .Distinct()
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && typeof(IMvxView).IsAssignableFrom(type))
                .OrderBy(type => type.FullName, StringComparer.Ordinal);
            foreach (var viewType in views)
            {
                var viewModelType = FindViewModelType(viewType);
                if (viewModelType != null && !container.Lookup.ContainsKey(viewModelType))
                {
                    container.Add(viewModelType, viewType);
                }
            }

            foreach (var entry in viewModelViewLookup)
            {
                container.Add(entry.Key, entry.Value);
            }

            return container;
        }

        protected virtual IMvxAndroidViewPresenter CreateViewPresenter()
        {
            return new MvxAndroidViewPresenter(this.AndroidViewAssemblies);
        }

        /// <summary>
        /// Registers a messenger when the app has not.
        /// </summary>
        protected virtual void InitializeLastChance()
        {
            if (!Mvx.IoCProvider.CanResolve<IMvxMessenger>())
            {
                Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxMessenger, MvxMessengerHub>();
            }
        }

        private static Type FindViewModelType(Type viewType)
        {
            for (var type = viewType; type != null; type = type.BaseType)
            {
                if (type.IsGenericType)
                {
                    var viewModelType = type.GetGenericArguments().FirstOrDefault(argument => typeof(IMvxViewModel).IsAssignableFrom(argument));
                    if (viewModelType != null)
                    {
                        return viewModelType;
                    }
                }
            }

            return null;
        }

        private void Initialize()
        {
            this.InitializeFirstChance();
            this.InitializeInpcInterception();

            var app = this.CreateApp();
            Mvx.IoCProvider.RegisterSingleton<IMvxApplication>(app);
            app.Initialize();

            var converters = new MvxValueConverterRegistry();
            foreach (var assembly in new[] { typeof(MvxVisibilityValueConverter).Assembly, typeof(MvxCommandParameterValueConverter).Assembly, app.GetType().Assembly, this.GetType().Assembly }.Distinct())
            {
                converters.AddOrOverwriteFrom(assembly);
            }

            Mvx.IoCProvider.RegisterSingleton<IMvxValueConverterLookup>(converters);

            Mvx.IoCProvider.RegisterSingleton<IMvxViewsContainer>(this.InitializeViewLookup(new Dictionary<Type, Type>()));

            var presenter = this.CreateViewPresenter();
            Mvx.IoCProvider.RegisterSingleton<IMvxViewPresenter>(presenter);
            Mvx.IoCProvider.RegisterSingleton<IMvxAndroidViewPresenter>(presenter);

            this.InitializeLastChance();
        }
    }

    public abstract class MvxAndroidSetup<TApplication> : MvxAndroidSetup
        where TApplication : class, IMvxApplication
    {
        /// <summary>
        /// Builds TApplication through IoC (constructor injection).
        /// </summary>
        protected override IMvxApplication CreateApp()
        {
            return Mvx.IoCProvider.IoCConstruct<TApplication>();
        }
    }
}
