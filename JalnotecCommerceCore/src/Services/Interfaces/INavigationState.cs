/*
 * String-keyed store of objects, read through a TryGetValue pattern that reports absence instead
 * of failing.
 */
namespace Jalnotec.Commerce.Core.Services.Interfaces
{
    public interface INavigationState
    {
        bool TryGetValue(string type, out object value);

        void Set(string type, object value);

        void Remove(string type);
    }
}
