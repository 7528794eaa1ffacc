/*
 * Checks that a card number is 12 to charactersLimit characters long and passes the Luhn checksum.
 * The check can only be called through the ITextValidator interface.
 */
using System.Linq;

namespace Jalnotec.Commerce.Core.ViewModels.Checkout.Validators
{
    public class CreditCardNumberValidator : ITextValidator
    {
        bool ITextValidator.IsValid(string text, int charactersLimit)
        {

            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            if (text.Length < 12 || text.Length > charactersLimit)
            {
                return false;
            }

            // Non-digits are dropped from the sum though they count toward length. Counting from
            // the right, every second digit is doubled and its digits added: 8 becomes 16, which
            // counts as 7.
            var sum = text.ToCharArray().Where(e => e >= '0' && e <= '9')
                .Reverse()
                .Select((e, i) => (e - 48) * (i % 2 == 0 ? 1 : 2))
                .Sum(e => e / 10 + e % 10);

            return sum % 10 == 0;
        }
    }
}
