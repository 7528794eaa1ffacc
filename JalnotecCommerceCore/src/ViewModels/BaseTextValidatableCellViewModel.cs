/*
 * Base for text input cells that validate on every change. Setting Value, Prefix or
 * CharactersLimit reruns ValidateValue. That method asks the optional Validator for a verdict,
 * also requires a non-empty value to start with a non-empty Prefix, and then publishes IsValid and
 * ErrorMessage. ValidateRequiredValue is a separate check that must be called explicitly and can
 * only mark the cell invalid.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using System;
    using Jalnotec.Commerce.Core.ViewModels.Checkout.Validators;

    public class BaseTextValidatableCellViewModel : DefaultActionCellViewModel
    {
        private string value;
        private bool isValid = true;
        /// <summary>
        /// This is a public field, so assigning it does not revalidate. While it is null,
        /// ValidateValue treats any value as valid.
        /// </summary>
        public ITextValidator Validator;

        private string prefix;
        private int charactersLimit;

        public string DefaultErrorMessage;
        private string errorMessage;

        public Action OnValueChanged { get; set; }

        public string Value
        {
            get => this.value;
            set
            {
                this.value = value;
                this.RaisePropertyChanged(() => this.Value);
                // Runs before validation, so a handler here still sees the IsValid result from the
                // previous value.
                this.OnValueChanged?.Invoke();

                this.ValidateValue();
            }
        }

        public string Prefix
        {
            get => this.prefix;
            set
            {
                this.prefix = value;
                this.ValidateValue();
                this.RaisePropertyChanged(() => this.Prefix);
            }
        }

        public int CharactersLimit
        {
            get => this.charactersLimit;
            set
            {
                this.charactersLimit = value;
                this.ValidateValue();
                this.RaisePropertyChanged(() => this.CharactersLimit);
            }
        }

        public bool IsValid
        {
            get => this.isValid;
            set
            {
                // OnIsValidChanged fires only when the flag actually flips, while PropertyChanged
                // is raised on every assignment.
                bool valueChanged = value != this.isValid;

                this.isValid = value;

                if (valueChanged)
                {
                    this.OnIsValidChanged?.Invoke();
                }

                this.RaisePropertyChanged(() => this.IsValid);
            }
        }

        public Action OnIsValidChanged { get; set; }

        public string ErrorMessage
        {
            get => this.errorMessage;
            set
            {
                this.errorMessage = value;
                this.RaisePropertyChanged(() => this.ErrorMessage);
            }
        }

        public void ValidateRequiredValue(string requiredValueErrorMessage)
        {
            // Null and empty strings both count as missing. A non-empty value leaves IsValid and
            // ErrorMessage untouched, so an earlier failure is not cleared here.
            if (string.IsNullOrEmpty(this.Value))
            {
                this.ErrorMessage = requiredValueErrorMessage;
                this.IsValid = false;
            }
        }

        public void ValidateValue()
        {
            if (this.Validator != null)
            {
                bool isValid = this.Validator.IsValid(this.Value, this.CharactersLimit);
                if (!string.IsNullOrEmpty(this.Value) && !string.IsNullOrEmpty(this.Prefix))
                {
                    // The prefix test is case-sensitive and culture-aware. With Prefix "+1", the
                    // value "+44 20" fails even if the Validator accepted it.
                    isValid &= this.Value.StartsWith(this.prefix, StringComparison.CurrentCulture);
                }
                // ErrorMessage receives DefaultErrorMessage on every run, whether the value is
                // valid or not, so only IsValid says whether the message applies.
                this.ErrorMessage = this.DefaultErrorMessage;
                this.IsValid = isValid;
            }
            else
            {
                this.IsValid = true;
            }
        }
    }
}
