/*
 * Sets up the MvvmCross application by naming the Akavache cache store, registering every core
 * service in the IoC container, and choosing AppStart as the custom start object. Most services
 * are lazy singletons, so each is built on first resolve and then shared. The order of those lazy
 * lines does not matter as long as all are registered before anything resolves them. CacheService
 * is the exception: it is built right away.
 */
using Akavache;
using Jalnotec.Commerce.API.Services;
using Jalnotec.Commerce.API.Services.Interfaces;
using Jalnotec.Commerce.Core.Helpers;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Interfaces;
using Jalnotec.Commerce.Utils;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Splat;

namespace Jalnotec.Commerce.Core
{
    public class CoreApp : MvxApplication
    {
        public override void Initialize()
        {
            Profiler.Start("Core > CoreApp > Initialize");
            // Set first because Akavache uses ApplicationName to place its cache storage. Changing
            // it points the app at a different store.
            BlobCache.ApplicationName = "JalnotecMobile";
            // Lazy registration means the hub is created on first resolve and then reused. Each
            // later Lazy line works the same way.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMvxMessenger, MvxMessengerHub>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IClientService, IscClientService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAdminClientService, AdminClientService>();
            // A type registration with a factory, so each resolve asks Splat's locator again
            // instead of holding one instance in MvvmCross.
            Mvx.IoCProvider.RegisterType<IFilesystemProvider>(() => Splat.Locator.Current.GetService<IFilesystemProvider>());
            // Built immediately, not lazily. Anything its constructor resolves, such as the
            // filesystem provider registered on the line above, must already be registered at this
            // point. Moving this line earlier could make that resolve fail.
            Mvx.IoCProvider.ConstructAndRegisterSingleton<ICacheService, CacheService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISessionService, SessionService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ICategoryService, CategoryService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAccountService, AccountService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAuthenticationService, AuthenticationService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAdminAuthenticationService, AdminAuthenticationService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISettingsService, SettingsService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IProductService, ProductService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IProductV2Service, ProductV2Service>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IWebsiteService, WebsiteService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IWarehouseService, WarehouseService>();
            // AppStart's constructor needs this service, along with ILocalStorageService,
            // ISecureStorageService and both client services. Each must be registered before the
            // app start object is created.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAppConfigurationService, AppConfigurationService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ILocatorService, LocatorService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAddressService, AddressService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ICartLineService, CartLineService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ICartService, CartService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IOrderService, OrderService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IWishListService, WishListService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IWishListLineService, WishListLineService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMobileContentService, MobileContentService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMobileSpireContentService, MobileSpireContentService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IContentConfigurationService, ContentConfigurationService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAutocompleteService, AutocompleteService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBrandService, BrandService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ITranslationService, TranslationService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IDealerService, DealerService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IPaymentProfileService, PaymentProfileService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IInvoiceService, InvoiceService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IJobQuoteService, JobQuoteService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IQuoteService, QuoteService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IQuoteLineService, QuoteLineService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IVmiLocationsService, VmiLocationsService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IBiometricAuthenticationService, BiometricAuthenticationService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<INavigationState, NavigationState>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IAddCartLineFactory, AddCartLineFactory>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IGooglePlacesService, GooglePlacesService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ILocalizationService, LocalizationService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ISearchHistoryService, SearchHistoryService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<ILocationSearchHistoryService, LocationSearchHistoryService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IMessageService, MessageService>();
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IVmiService, VmiCoreService>();

            // Registered last, after all the services AppStart depends on are in the container.
            RegisterCustomAppStart<AppStart>();
            Profiler.Stop("Core > CoreApp > Initialize");
        }
    }
}
