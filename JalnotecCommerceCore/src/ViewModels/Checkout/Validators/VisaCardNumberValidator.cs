/*
 * Validates a card number using the Luhn checksum on its digits.
 */
using System.Linq;

namespace Jalnotec.Commerce.Core.ViewModels.Checkout.Validators
{
    public class VisaCardNumberValidator : ITextValidator
    {
        bool ITextValidator.IsValid(string text, int charactersLimit)
        {
            if (string.IsNullOrWhiteSpace(text) || text.Length < charactersLimit)
            {
                return false;
            }

            // Digits reversed; every second digit doubled and digit-summed (7→14→5); total must
            // divide by ten. Length check counts non-digit characters too.
            return text.ToCharArray().Where(e => e >= '0' && e <= '9').Reverse().Select((e, i) => (e - 48) * ((i % 2 == 0) ? 1 : 2)).Select(e => e / 10 + e % 10).Sum() % 10 == 0;
        }
    }
}
