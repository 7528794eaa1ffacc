/*
 * Represents one editable price-break row with a start quantity, end quantity and price. Each is
 * kept as a nullable decimal plus a display string. Setting a numeric property reformats its
 * display string and notifies the view. The Change methods parse text typed in the view. They
 * either go through the property, reformatting and notifying, or write only the backing field,
 * leaving the text being typed alone. An end quantity of zero means no upper bound and shows as
 * the localized Max keyword.
 */
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using System;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    public class QuoteLinePricingPriceBreakItemViewModel : MvxViewModel
    {
        public event EventHandler UpdateStartQuantityHandler;
        public event EventHandler UpdateEndQuantityHandler;
        public event EventHandler UpdatePriceHandler;

        /// <summary>
        /// Assigned by the owner of the row list; this row only forwards itself to it.
        /// </summary>
        private MvxAsyncCommand<QuoteLinePricingPriceBreakItemViewModel> deletePriceBreakItemCommand;
        public MvxAsyncCommand<QuoteLinePricingPriceBreakItemViewModel> DeletePriceBreakItemCommand
        {
            get
            {
                return deletePriceBreakItemCommand;
            }
            set
            {
                deletePriceBreakItemCommand = value;
                RaisePropertyChanged(() => DeletePriceBreakItemCommand);
            }
        }

        private MvxCommand<object> deleteItemButton;
        public MvxCommand<object> DeleteItemButton
        {
            get
            {
                // Created once on first access. The sender argument is ignored in favour of the
                // row itself.
                this.deleteItemButton = this.deleteItemButton ?? new MvxCommand<object>(this.DeleteItemAction);
                return this.deleteItemButton;
            }
        }

        private void DeleteItemAction(object sender)
        {
            // Nothing happens when no delete command has been assigned. The call is not awaited,
            // so this returns before the deletion completes.
            this.DeletePriceBreakItemCommand?.ExecuteAsync(this);
        }

        private string startQtyDisplay;
        public string StartQtyDisplay
        {
            get { return startQtyDisplay; }
            set
            {
                startQtyDisplay = value;
                RaisePropertyChanged(() => StartQtyDisplay);
            }
        }

        private decimal? startQty;
        public decimal? StartQty
        {
            get { return startQty; }
            set
            {
                startQty = value;

                if (value.HasValue)
                {
                    // Rounded to two places, then formatted with group separators and no decimals.
                    // For example, 1500 shows as "1,500"; zero shows as an empty string, because
                    // the # digits print nothing for it.
                    StartQtyDisplay = string.Format("{0:#,###}", decimal.Round((decimal)value, 2));
                }
                else
                {
                    StartQtyDisplay = string.Empty;
                }

                RaisePropertyChanged(() => StartQty);
            }
        }

        private string endQtyDisplay;
        public string EndQtyDisplay
        {
            get { return endQtyDisplay; }
            set
            {
                endQtyDisplay = value;
                RaisePropertyChanged(() => EndQtyDisplay);
            }
        }

        private decimal? endQty;
        public decimal? EndQty
        {
            get { return endQty; }
            set
            {
                endQty = value;

                // Zero is checked before HasValue so it shows Max instead of an empty number. Null
                // never equals zero here and falls through to the empty string.
                if (value == decimal.Zero)
                {
                    EndQtyDisplay = LocalizationConstants.Keyword.Max.Localized();
                }
                else if (value.HasValue)
                {
                    EndQtyDisplay = string.Format("{0:#,###}", decimal.Round((decimal)value, 2));
                }
                else
                {
                    EndQtyDisplay = string.Empty;
                }

                RaisePropertyChanged(() => EndQty);
            }
        }

        private bool endQtyEnabled;
        public bool EndQtyEnabled
        {
            get { return endQtyEnabled; }
            set
            {
                endQtyEnabled = value;
                RaisePropertyChanged(() => EndQtyEnabled);
            }
        }

        private string priceDisplay;
        public string PriceDisplay
        {
            get { return priceDisplay; }
            set
            {
                // The stored text never contains CoreConstants.CurrencySymbol, so the symbol the
                // Price setter prefixes is stripped again at once. In an en-US culture, 1234.5
                // passes through as symbol plus "1,234.50" and is stored as "1,234.50".
                if (value.Contains(CoreConstants.CurrencySymbol))
                {
                    priceDisplay = value.Replace(CoreConstants.CurrencySymbol, string.Empty);
                }
                else
                {
                    priceDisplay = value;
                }

                RaisePropertyChanged(() => PriceDisplay);
            }
        }

        private decimal? price;
        public decimal? Price
        {
            get { return price; }
            set
            {
                price = value;

                if (value.HasValue)
                {
                    // Always two decimals and at least one integer digit, so 0 shows as "0.00"
                    // before the symbol is stripped.
                    PriceDisplay = $"{CoreConstants.CurrencySymbol}{decimal.Round((decimal)price, 2):#,0.00}";
                }
                else
                {
                    PriceDisplay = string.Empty;
                }

                RaisePropertyChanged(() => Price);
            }
        }

        public string ToTitle { get { return LocalizationConstants.Keyword.To.Localized(); } }

        private bool quantityIsValid;
        public bool QuantityIsValid {
            get { return quantityIsValid; }
            set
            {
                quantityIsValid = value;
                RaisePropertyChanged(() => QuantityIsValid);
            }
        }

        public QuoteLinePricingPriceBreakItemViewModel()
        {
            // Starts valid; nothing in this class changes it afterwards.
            this.QuantityIsValid = true;
        }


        private bool shouldFocusOnQuantity;

        public bool ShouldFocusOnQuantity
        {
            get { return shouldFocusOnQuantity; }
            set
            {
                shouldFocusOnQuantity = value;
                RaisePropertyChanged(() => ShouldFocusOnQuantity);
            }
        }

        /// <summary>
        /// Called by the view once focus is applied, so a later notification does not pull focus
        /// back to the quantity field.
        /// </summary>
        public void QuantityWasFocused()
        {
            ShouldFocusOnQuantity = false;
        }

        /// <summary>
        /// Blank or unparsable text re-assigns the current value through the property. That
        /// regenerates the display string and notifies, so the field reverts to the last good
        /// number. Valid text with isUpdateUI true goes through the property; with false only the
        /// field changes, leaving the typed text untouched. Parsing uses the current culture.
        /// </summary>
        public void ChangeStartQty(string newQuantityString, bool isUpdateUI = true)
        {
            if (string.IsNullOrWhiteSpace(newQuantityString) || !decimal.TryParse(newQuantityString, out decimal newQuantity))
            {
                StartQty = startQty;
            }
            else
            {
                if (StartQty == newQuantity && !isUpdateUI)
                {
                    return;
                }

                if (isUpdateUI)
                {
                    StartQty = newQuantity;
                }
                else
                {
                    startQty = newQuantity;
                }
            }
        }

        public void ChangeEndQty(string newQuantityString, bool isUpdateUI = true)
        {
            // Only the literal "Max", in any case, maps to zero, the no-upper-bound value. Other
            // text that fails to parse restores the previous end quantity.
            if (newQuantityString.Equals("Max", StringComparison.OrdinalIgnoreCase))
            {
                newQuantityString = "0";
            }

            if (string.IsNullOrWhiteSpace(newQuantityString) || !decimal.TryParse(newQuantityString, out decimal newQuantity))
            {
                EndQty = endQty;
            }
            else
            {
                if (EndQty == newQuantity && !isUpdateUI)
                {
                    return;
                }

                if (isUpdateUI)
                {
                    EndQty = newQuantity;
                }
                else
                {
                    endQty = newQuantity;
                }
            }
        }

        /// <summary>
        /// Unlike the quantity methods, this defaults to updating only the field. Any "$"
        /// characters are removed before parsing. For example, "$12.5" with the default stores 12.5
        /// in price while PriceDisplay keeps the typed text.
        /// </summary>
        public void ChangePrice(string newPriceString, bool isUpdateUI = false)
        {
            newPriceString = newPriceString.Replace("$", string.Empty);
            if (string.IsNullOrWhiteSpace(newPriceString) || !decimal.TryParse(newPriceString, out decimal newPrice))
            {
                Price = price;
            }
            else
            {
                if (Price == newPrice && !isUpdateUI)
                {
                    return;
                }

                if (isUpdateUI)
                {
                    Price = newPrice;
                }
                else
                {
                    price = newPrice;
                }
            }
        }
    }
}
