/*
 * Holds the state of a discount entry form that applies one whole-number percentage under a
 * selectable calculation method. The percentage arrives as text through ChangeQuantity and is
 * stored in Percent. Validate then checks it against the selected method's MaximumDiscount and
 * MinimumMargin, and UpdateQuantityOrderedHandler announces the change. Choosing a method also
 * runs Validate, so QuantityIsValid follows the newly chosen limits. CalculationMethods supplies
 * both the picker's text list and the HasMultipleCalculationMethod flag.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.Core.Services;
    using Jalnotec.Commerce.Core.Services.Constants;
    using MvvmCross;
    using MvvmCross.ViewModels;

    /// <summary>
    /// Defines the QuoteAllDiscountViewModel.
    /// </summary>
    public class QuoteAllDiscountViewModel : MvxViewModel
    {
        #region Fields

        /// <summary>
        /// Percentage last accepted by ChangeQuantity, which Validate compares against the selected
        /// method's discount and margin limits.
        /// </summary>
        private int percent;

        private bool shouldFocusOnQuantity;

        private bool quantityIsValid;

        private MvxObservableCollection<CalculationMethod> calculationMethods;

        private CalculationMethod selectedCalculationMethod;

        private string selectedCalculationMethodTitle;

        private bool hasMultipleCalculationMethod;

        private string discountMessage;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="QuoteAllDiscountViewModel"/> class.
        /// </summary>
        public QuoteAllDiscountViewModel()
        {
            // Starts valid so that no error shows before any percentage or method has been chosen.
            this.QuantityIsValid = true;
        }

        /// <summary>
        /// Defines the UpdateQuantityOrderedHandler.
        /// </summary>
        public event EventHandler UpdateQuantityOrderedHandler;


        /// <summary>
        /// Gets or sets the Percent.
        /// </summary>
        public int Percent
        {
            get
            {
                return this.percent;
            }

            set
            {
                this.percent = value;
                this.RaisePropertyChanged(() => this.Percent);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether ShouldFocusOnQuantity.
        /// </summary>
        public bool ShouldFocusOnQuantity
        {
            get => this.shouldFocusOnQuantity;
            set
            {
                this.shouldFocusOnQuantity = value;
                this.RaisePropertyChanged(() => this.ShouldFocusOnQuantity);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether QuantityIsValid.
        /// </summary>
        public bool QuantityIsValid
        {
            get => this.quantityIsValid;
            set
            {
                this.quantityIsValid = value;
                this.RaisePropertyChanged(() => this.QuantityIsValid);
            }
        }

        /// <summary>
        /// Gets or sets the CalculationMethods.
        /// </summary>
        public MvxObservableCollection<CalculationMethod> CalculationMethods
        {
            get => this.calculationMethods;
            set
            {
                this.calculationMethods = value;
                // Having more than one method makes HasMultipleCalculationMethod true, which the
                // view can use to decide whether a choice is needed.
                this.HasMultipleCalculationMethod = this.calculationMethods.Count > 1;
                this.RaisePropertyChanged(() => this.CalculationMethods);
            }
        }

        /// <summary>
        /// Gets a List of CalculationMethod NameValues.
        /// </summary>
        public List<string> CalculationMethodList
        {
            get
            {
                var list = new List<string>();

                // Each method adds one entry in collection order, so list indexes line up with
                // CalculationMethods. The entry is DisplayName if non-blank, otherwise Name if
                // non-blank, otherwise Value.
                foreach(var method in this.calculationMethods)
                {
                    var name = string.Empty;
                    if (!string.IsNullOrWhiteSpace(method?.DisplayName))
                    {
                        name = method.DisplayName;
                    }
                    else if (!string.IsNullOrWhiteSpace(method?.Name))
                    {
                        name = method.Name;
                    }
                    else
                    {
                        name = method.Value;
                    }

                    list.Add(name);
                }

                return list;
            }
        }

        /// <summary>
        /// Gets or sets the SelectedCalculationMethod.
        /// </summary>
        public CalculationMethod SelectedCalculationMethod
        {
            get => this.selectedCalculationMethod;
            set
            {
                this.selectedCalculationMethod = value;

                // The title uses the same DisplayName, Name, Value fallback as
                // CalculationMethodList, and a null selection gives a null title.
                if (!string.IsNullOrWhiteSpace(value?.DisplayName))
                {
                    this.SelectedCalculationMethodTitle = value.DisplayName;
                }
                else if (!string.IsNullOrWhiteSpace(value?.Name))
                {
                    this.SelectedCalculationMethodTitle = value.Name;
                }
                else
                {
                    this.SelectedCalculationMethodTitle = value?.Value;
                }

                // Revalidates so QuantityIsValid reflects the new method's limits against the
                // existing Percent.
                this.Validate();
                this.RaisePropertyChanged(() => this.SelectedCalculationMethod);
            }
        }

        /// <summary>
        /// Gets or sets the SelectedCalculationMethodTitle.
        /// </summary>
        public string SelectedCalculationMethodTitle
        {
            get => this.selectedCalculationMethodTitle;
            set
            {
                this.selectedCalculationMethodTitle = value;
                this.RaisePropertyChanged(() => this.SelectedCalculationMethodTitle);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether HasMultipleCalculationMethod.
        /// </summary>
        public bool HasMultipleCalculationMethod
        {
            get => this.hasMultipleCalculationMethod;
            set
            {
                this.hasMultipleCalculationMethod = value;
                this.RaisePropertyChanged(() => this.HasMultipleCalculationMethod);
            }
        }


        /// <summary>
        /// Gets the CalculationMethodPickerTitle.
        /// </summary>
        public string CalculationMethodPickerTitle => LocalizationConstants.Keyword.DiscountBy.Localized();

        /// <summary>
        /// Gets or sets the DiscountMessage.
        /// </summary>
        public string DiscountMessage
        {
            get => this.discountMessage;
            set
            {
                this.discountMessage = value;
                this.RaisePropertyChanged(() => this.DiscountMessage);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// The QuantityWasFocused.
        /// </summary>
        public void QuantityWasFocused() => this.ShouldFocusOnQuantity = false;

        /// <summary>
        /// The ChangeQuantity.
        /// </summary>
        /// <param name="newQuantityString">The newQuantityString<see cref="string"/>.</param>
        public void ChangeQuantity(string newQuantityString)
        {
            if (string.IsNullOrWhiteSpace(newQuantityString) || !int.TryParse(newQuantityString, out int newQuantity))
            {
                // Assigning the current value back raises PropertyChanged for Percent, so bound
                // views can replace rejected text with the stored number.
                this.Percent = this.percent;
                return;
            }

            // An unchanged percentage skips both validation and the update event.
            if (this.Percent == newQuantity)
            {
                return;
            }

            this.Percent = newQuantity;
            this.Validate();
            // Listeners receive this view model as sender and null arguments, after
            // QuantityIsValid has already been updated.
            this.UpdateQuantityOrderedHandler?.Invoke(this, null);
        }

        /// <summary>
        /// The Validate.
        /// </summary>
        /// <returns>The <see cref="bool"/>.</returns>
        public bool Validate()
        {
            // A missing method, a null string or unparsable text leaves the limit at zero, and the
            // check below treats zero as no limit.
            decimal.TryParse(this.SelectedCalculationMethod?.MaximumDiscount, out var maximumDiscount);
            decimal.TryParse(this.SelectedCalculationMethod?.MinimumMargin, out var minimumMargin);

            // Percent must not exceed a nonzero maximum discount and must reach a nonzero minimum
            // margin. For example, a maximum of 20 and a margin of 5 accept 5 through 20 and
            // reject 25 and 3.
            this.QuantityIsValid = ((maximumDiscount == decimal.Zero || this.Percent <= maximumDiscount) && (minimumMargin == decimal.Zero || this.Percent >= minimumMargin));
            // The message is set to the same localized text whether the check passed or failed.
            this.DiscountMessage = LocalizationConstants.Keyword.DiscountMessage.Localized();

            return this.QuantityIsValid;
        }

        #endregion
    }
}
