namespace Jalnotec.Commerce.Core.Services
{
    using Jalnotec.Commerce.Core.Services.Interfaces;
    using MvvmCross;

    /// <summary>
    /// Builds cell and widget view models through the IoC container, so their constructor
    /// services are filled in the same way as for screens.
    /// </summary>
    public class LocatorService : ILocatorService
    {
        public T Construct<T>() where T : class
        {
            return Mvx.IoCProvider.IoCConstruct<T>();
        }
    }
}
