/*
 * Text entry cell that adds keyboard type, editability, a hint, layout flags and focus to the
 * validating base. Its constructor wires EditingWillEnd to run validation and then pass control to
 * the optional EditingDidEnd command. A view that executes EditingWillEnd when editing finishes
 * therefore gets a fresh IsValid before the outer handler runs.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using System.Windows.Input;
    using MvvmCross.Commands;

    public class DefaultTextCellViewModel : BaseTextValidatableCellViewModel
    {
        public DefaultTextCellViewModel()
        {
            // Created here so the cell works without setup. The setter is public, so replacing
            // EditingWillEnd also removes the built-in validation step.
            this.EditingWillEnd = new MvxCommand(this.EditingEnd);
        }

        private KeyboardType keyboardType;
        /// <summary>
        /// Editable by default, while the other flags start false.
        /// </summary>
        private bool isEditable = true;
        private string hint;

        private bool isBorderHidden;
        private bool isHalfScreen;
        private bool isRightToLeft;
        private bool isFocus;

        /// <summary>
        /// Optional. EditingEnd executes it with the cell itself as the parameter.
        /// </summary>
        public ICommand EditingDidEnd { get; set; }

        public ICommand EditingWillEnd { get; set; }

        public KeyboardType KeyboardType
        {
            get => this.keyboardType;
            set
            {
                this.keyboardType = value;
                this.RaisePropertyChanged(() => this.KeyboardType);
            }
        }

        public bool IsEditable
        {
            get => this.isEditable;
            set
            {
                this.isEditable = value;
                this.RaisePropertyChanged(() => this.IsEditable);
            }
        }

        public string Hint
        {
            get => this.hint;
            set
            {
                this.hint = value;
                this.RaisePropertyChanged(() => this.Hint);
            }
        }

        /// <summary>
        /// Raises no change notification, unlike most properties in this class.
        /// </summary>
        public string InfoText { get; set; }

        private void EditingEnd()
        {
            // Validation runs first so that the EditingDidEnd handler reads up-to-date IsValid and
            // ErrorMessage values.
            this.ValidateValue();
            this.EditingDidEnd?.Execute(this);
        }

        public bool IsBorderHidden
        {
            get => this.isBorderHidden;
            set
            {
                this.isBorderHidden = value;
                this.RaisePropertyChanged(() => this.IsBorderHidden);
            }
        }

        public bool IsHalfScreen
        {
            get => this.isHalfScreen;
            set
            {
                this.isHalfScreen = value;
                this.RaisePropertyChanged(() => this.IsHalfScreen);
            }
        }

        public bool IsRightToLeft
        {
            get => this.isRightToLeft;
            set
            {
                this.isRightToLeft = value;
                this.RaisePropertyChanged(() => this.IsRightToLeft);
            }
        }

        public bool IsFocus
        {
            get => this.isFocus;
            set
            {
                this.isFocus = value;
                this.RaisePropertyChanged(() => this.IsFocus);
            }
        }
    }
}
