/*
 * Passes non-empty text whose length exactly equals charactersLimit; only the length is compared,
 * so with the default limit of 0 every input fails.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Checkout.Validators
{
    public class SecurityCodeValidator : ITextValidator
    {
        public bool IsValid(string text, int charactersLimit = 0)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            return (text.Length == charactersLimit);
        }
    }
}
