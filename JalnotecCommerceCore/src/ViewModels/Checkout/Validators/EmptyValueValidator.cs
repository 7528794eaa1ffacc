/*
 * Passes any non-null, non-empty text, including whitespace only; charactersLimit is ignored.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Checkout.Validators
{
    public class EmptyValueValidator : ITextValidator
    {
        public bool IsValid(string text, int charactersLimit = 0)
        {
            return !string.IsNullOrEmpty(text);
        }
    }
}
