/*
 * Combines two text cell view models in one cell. Each keeps its own value and validation, and
 * replacing either one raises PropertyChanged for that property only.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    public class DefaultTwoTextCellViewModel : BaseCellViewModel
    {
        private DefaultTextCellViewModel firstTextViewModel;
        private DefaultTextCellViewModel secondTextViewModel;

        public DefaultTextCellViewModel FirstTextViewModel
        {
            get => this.firstTextViewModel;
            set
            {
                this.firstTextViewModel = value;
                this.RaisePropertyChanged(() => this.FirstTextViewModel);
            }
        }

        public DefaultTextCellViewModel SecondTextViewModel
        {
            get => this.secondTextViewModel;
            set
            {
                this.secondTextViewModel = value;
                this.RaisePropertyChanged(() => this.SecondTextViewModel);
            }
        }
    }
}
