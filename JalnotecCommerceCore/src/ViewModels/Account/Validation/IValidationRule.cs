/*
 * A check on a value of type T, paired with the message to show when the check fails.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Account.Validation
{
    public interface IValidationRule<T>
    {
        string ValidationMessage { get; set; }

        bool Check(T value);
    }
}
