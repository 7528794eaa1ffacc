/*
 * Validates text, with an optional character limit that defaults to 0.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Checkout.Validators
{
    public interface ITextValidator
    {
        bool IsValid(string text, int charactersLimit = 0);
    }
}
