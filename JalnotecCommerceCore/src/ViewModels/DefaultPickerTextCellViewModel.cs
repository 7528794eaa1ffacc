/*
 * State for a picker cell: the candidate values, their display descriptions, the chosen value and
 * a text Value, plus validation state. Choosing a value marks the cell valid and raises
 * OnValueSelected. ValidateRequiredValue is the only code here that marks the cell invalid. Value
 * and SelectedValue are independent, so setting one never updates the other.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using System;
    using MvvmCross.ViewModels;

    public class DefaultPickerTextCellViewModel : DefaultActionCellViewModel
    {
        private bool isValid = true;

        private bool isHalfScreen;
        private string value;
        private string errorMessage;
        /// <summary>
        /// AvailableValues and AvailableValueDescriptions are separate collections, and nothing
        /// here keeps their lengths or their order in step.
        /// </summary>
        private MvxObservableCollection<object> availableValues;
        private MvxObservableCollection<string> availableValueDescriptions;
        private object selectedValue;

        public event EventHandler<object> OnValueSelected;

        public string Hint { get; set; }

        public bool IsHalfScreen
        {
            get => this.isHalfScreen;
            set
            {
                this.isHalfScreen = value;
                this.RaisePropertyChanged(() => this.IsHalfScreen);
            }
        }

        public string Value
        {
            get => this.value;
            set
            {
                this.value = value;
                this.RaisePropertyChanged(() => this.Value);
            }
        }

        public string ErrorMessage
        {
            get => this.errorMessage;
            set
            {
                this.errorMessage = value;
                this.RaisePropertyChanged(() => this.ErrorMessage);
            }
        }

        public bool IsValid
        {
            get => this.isValid;
            set
            {
                this.isValid = value;
                this.RaisePropertyChanged(() => this.IsValid);
            }
        }

        public MvxObservableCollection<object> AvailableValues
        {
            get => this.availableValues;
            set
            {
                this.availableValues = value;
                this.RaisePropertyChanged(() => this.AvailableValues);
            }
        }

        public MvxObservableCollection<string> AvailableValueDescriptions
        {
            get => this.availableValueDescriptions;
            set
            {
                this.availableValueDescriptions = value;
                this.RaisePropertyChanged(() => this.AvailableValueDescriptions);
            }
        }

        public object SelectedValue
        {
            get => this.selectedValue;
            set
            {
                this.selectedValue = value;
                this.RaisePropertyChanged(() => this.SelectedValue);
                // Any assignment, even null, resets IsValid to true and leaves ErrorMessage as it
                // was.
                this.IsValid = true;
                // Raised after the property notifications, with the new value as the event
                // argument.
                this.OnValueSelected?.Invoke(this, value);
            }
        }

        public void ValidateRequiredValue(string requiredValueErrorMessage)
        {
            // Checks SelectedValue rather than the Value text, so a cell that has text but no
            // selection still fails.
            if (this.SelectedValue == null)
            {
                this.ErrorMessage = requiredValueErrorMessage;
                this.IsValid = false;
            }
        }
    }
}
