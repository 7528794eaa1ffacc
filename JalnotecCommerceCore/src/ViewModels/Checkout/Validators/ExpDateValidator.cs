/*
 * Accepts text that parses, in the current culture, as a moment no earlier than now.
 */
using System;

namespace Jalnotec.Commerce.Core.ViewModels.Checkout.Validators
{
    public class ExpDateValidator : ITextValidator
    {
        public bool IsValid(string text, int charactersLimit = 0)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            if (DateTime.TryParse(text, out var date))
            {
                // The comparison includes the current time: a date without a time parses as
                // midnight, so today's date fails once the day has begun.
                if (date >= DateTime.Now)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
