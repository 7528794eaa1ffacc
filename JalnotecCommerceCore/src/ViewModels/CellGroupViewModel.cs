/*
 * Groups cell view models under a title and carries a footer flag. Only IsTitleHighlighted raises
 * change notifications, so the other properties must be set before the view binds.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using MvvmCross.ViewModels;

    public class CellGroupViewModel : MvxViewModel
    {
        private bool isTitleHighlighted;
        public string GroupTitle { get; set; }

        public MvxObservableCollection<object> Cells { get; set; }

        public bool HasFooter { get; set; }

        public bool IsTitleHighlighted
        {
            get => this.isTitleHighlighted;
            set
            {
                this.isTitleHighlighted = value;
                this.RaisePropertyChanged(() => this.IsTitleHighlighted);
            }
        }
    }
}
