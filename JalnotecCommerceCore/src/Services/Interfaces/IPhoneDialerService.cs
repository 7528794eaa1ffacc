/*
 * Starts a phone dial for the given number string.
 */
namespace Jalnotec.Commerce.Core.Services.Interfaces
{
    public interface IPhoneDialerService
    {
        void Dial(string number);
    }
}
