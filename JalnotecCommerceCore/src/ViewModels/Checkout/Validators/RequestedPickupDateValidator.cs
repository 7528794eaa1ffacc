/*
 * Accepts text that parses, in the current culture, as a date on or after today.
 */
using System;

namespace Jalnotec.Commerce.Core.ViewModels.Checkout.Validators
{
    public class RequestedPickupDateValidator : ITextValidator
    {
        public bool IsValid(string text, int charactersLimit = 0)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            if (DateTime.TryParse(text,out var date))
            {
                // Today is midnight of the current day, so any time today passes and any time
                // yesterday fails.
                if (date >= DateTime.Today)
                {
                    return true;
                }
            }
            
            return false;
        }
    }
}
