/*
 * Supplies the localized titles and the two commands for the footer of the quote-request
 * confirmation. The commands are settable and are not created here, so the owner must assign them
 * before they can do anything.
 */
using MvvmCross.ViewModels;
using MvvmCross.Commands;
using System.Windows.Input;
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    public class QuoteRequestConfirmationFooterViewModel : MvxViewModel
    {
        public string ViewMyQuotesTitle => LocalizationConstants.Keyword.ViewMyQuotes.Localized();
        public ICommand ViewMyQuotesCommand { get; set; }

        public string ContinueShoppingTitle => LocalizationConstants.Keyword.ContinueShopping.Localized();
        public ICommand ContinueShoppingCommand { get; set; }
    }
}
