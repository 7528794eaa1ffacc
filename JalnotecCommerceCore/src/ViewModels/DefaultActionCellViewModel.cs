/*
 * Adds to a base cell two bindable flags, one for whether the cell has an action and one for
 * whether it is underlined, plus the command to run for that action.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using System.Windows.Input;

    public class DefaultActionCellViewModel : BaseCellViewModel
    {
        private bool hasAction;

        private bool hasUnderLine;

        public bool HasAction
        {
            get => this.hasAction;
            set
            {
                this.hasAction = value;
                this.RaisePropertyChanged(() => this.HasAction);
            }
        }

        public bool HasUnderLine
        {
            get => this.hasUnderLine;
            set
            {
                this.hasUnderLine = value;
                this.RaisePropertyChanged(() => this.HasUnderLine);
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification, so assign it before the cell is bound.
        /// </summary>
        public ICommand ActionLink { get; set; }
    }
}
