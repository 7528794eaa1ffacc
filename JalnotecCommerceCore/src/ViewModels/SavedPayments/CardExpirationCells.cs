using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Jalnotec.Commerce.Core.ViewModels.SavedPayments
{
    using MvvmCross.ViewModels;
    using Services;
    using Services.Constants;
    using ViewModels.Checkout.Validators;

    /// <summary>
    /// The expiry pickers of a card form, shared by the saved-card and checkout card screens:
    /// months 01 to 12 and this year and the next ones, each shown as its description once picked
    /// (month 3 as "03").
    /// </summary>
    public class CardExpirationCells
    {
        private const int YearsOffered = 15;

        /// <param name="cardYear">The year the card expires, offered first when it has passed, so an expired card still shows its own year.</param>
        public CardExpirationCells(int? cardYear = null)
        {
            var months = Enumerable.Range(1, 12).ToList();
            var years = Enumerable.Range(DateTime.Today.Year, YearsOffered).ToList();
            if (cardYear.HasValue && !years.Contains(cardYear.Value))
            {
                years.Insert(0, cardYear.Value);
            }

            this.Month = CreatePicker("ExpirationMonth", LocalizationConstants.Keyword.Month, LocalizationConstants.Keyword.SelectMonth, months, "00");
            this.Year = CreatePicker("ExpirationYear", LocalizationConstants.Keyword.Year, LocalizationConstants.Keyword.SelectYear, years, null);
        }

        public DefaultPickerTextCellViewModel Month { get; }

        public DefaultPickerTextCellViewModel Year { get; }

        /// <summary>
        /// Marks a missing month or year, and an expiry already past, on the cells; true when
        /// there is neither.
        /// </summary>
        public bool Validate()
        {
            this.Month.ValidateRequiredValue(SiteMessageConstants.DefaultValueCreditCardInfoExpirationMonthRequired.Localized());
            this.Year.ValidateRequiredValue(SiteMessageConstants.DefaultValueCreditCardInfoExpirationYearRequired.Localized());
            if (this.Month.SelectedValue == null || this.Year.SelectedValue == null)
            {
                return false;
            }

            // A card stays valid through the last day of its expiry month.
            var month = (int)this.Month.SelectedValue;
            var year = (int)this.Year.SelectedValue;
            var lastValidDay = new DateTime(year, month, DateTime.DaysInMonth(year, month)).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (!new ExpDateValidator().IsValid(lastValidDay))
            {
                this.Month.ErrorMessage = SiteMessageConstants.DefaultValueCreditCardInfoExpirationDateInvalid.Localized();
                this.Month.IsValid = false;
                return false;
            }

            // A past expiry marked on the month is cleared once the date picked is good.
            this.Month.IsValid = true;
            return true;
        }

        private static DefaultPickerTextCellViewModel CreatePicker(string testLabel, string hint, string placeholder, List<int> values, string format)
        {
            var cell = new DefaultPickerTextCellViewModel
            {
                TestLabel = testLabel,
                Hint = hint.Localized(),
                IsHalfScreen = true,
                HasAction = true,
                Value = placeholder.Localized(),
                AvailableValues = new MvxObservableCollection<object>(values.Cast<object>()),
                AvailableValueDescriptions = new MvxObservableCollection<string>(values.Select(o => o.ToString(format, CultureInfo.InvariantCulture)))
            };
            cell.OnValueSelected += ValueSelected;
            return cell;
        }

        private static void ValueSelected(object sender, object value)
        {
            if (sender is DefaultPickerTextCellViewModel cell && value != null)
            {
                var index = cell.AvailableValues.IndexOf(value);
                cell.Value = index >= 0 ? cell.AvailableValueDescriptions[index] : value.ToString();
            }
        }
    }
}
