using Jalnotec.Commerce.API.Models;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    /// <summary>
    /// The line whose notes are shown, the quote it belongs to, and whether the notes may be
    /// changed.
    /// </summary>
    public class QuoteLineNotesParameter
    {
        public string QuoteId;

        public bool IsCanEdit;

        public QuoteLine QuoteLine;
    }
}
