// Stand-in for MvvmCross (no registry serves it): only the members this project calls.
using System.Threading.Tasks;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public interface IMvxApplication
    {
        void Initialize();
    }

    /// <summary>
    /// Chooses and shows the first screen.
    /// </summary>
    public interface IMvxAppStart
    {
        bool IsStarted { get; }

        void Start(object hint = null);

        Task StartAsync(object hint = null);
    }

    public abstract class MvxApplication : IMvxApplication
    {
        /// <summary>
        /// Registers the app's services; called once by the setup.
        /// </summary>
        public virtual void Initialize()
        {
        }

        /// <summary>
        /// Registers TMvxAppStart as the lazily built IMvxAppStart. Registers this application as
        /// IMvxApplication too when nothing is registered for it yet, since the app start takes
        /// the application in its constructor.
        /// </summary>
        protected void RegisterCustomAppStart<TMvxAppStart>()
            where TMvxAppStart : class, IMvxAppStart
        {
            if (!Mvx.IoCProvider.CanResolve<IMvxApplication>())
            {
                Mvx.IoCProvider.RegisterSingleton<IMvxApplication>(this);
            }

            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxAppStart, TMvxAppStart>();
        }
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            this.Application = application;
            this.NavigationService = navigationService;
        }

        protected IMvxApplication Application { get; }

        protected IMvxNavigationService NavigationService { get; }

        public bool IsStarted { get; private set; }

        /// <summary>
        /// Runs StartAsync and waits for it, so the first screen has been navigated to on return.
        /// </summary>
        public void Start(object hint = null)
        {
            this.StartAsync(hint).GetAwaiter().GetResult();
        }

        public async Task StartAsync(object hint = null)
        {
            this.IsStarted = true;
            await this.NavigateToFirstViewModel(hint);
        }

        protected abstract Task NavigateToFirstViewModel(object hint = null);
    }
}
