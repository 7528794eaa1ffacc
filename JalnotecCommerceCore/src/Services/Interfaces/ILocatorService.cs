/*
 * Creates and returns an instance of a requested reference type T.
 */
namespace Jalnotec.Commerce.Core.Services.Interfaces
{
    public interface ILocatorService
    {
        T Construct<T>() where T : class;
    }
}
