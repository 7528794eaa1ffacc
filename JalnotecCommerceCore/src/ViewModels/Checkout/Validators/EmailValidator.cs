/*
 * Accepts text that contains non-space characters, an at sign, non-space characters, a dot and
 * more non-space characters. The pattern is unanchored, so a match anywhere in the text passes.
 */
using System.Text.RegularExpressions;

namespace Jalnotec.Commerce.Core.ViewModels.Checkout.Validators
{
    public class EmailValidator : ITextValidator
    {
        public bool IsValid(string text, int charactersLimit = 0)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            string MatchEmailPattern =
                "\\S+@\\S+\\.\\S+";

            return Regex.IsMatch(text, MatchEmailPattern, RegexOptions.IgnoreCase);
        }
    }
}
