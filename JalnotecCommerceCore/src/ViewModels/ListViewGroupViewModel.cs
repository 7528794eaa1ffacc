/*
 * Holds the three parts of one grouped list for binding: a header view model, an observable
 * collection of cell groups and a footer view model. Each setter raises a property-changed event
 * for its own property, so a bound view sees a new header, footer or whole collection when one is
 * assigned.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using MvvmCross.ViewModels;

    public class ListViewGroupViewModel : MvxViewModel
    {
        #region Members

        private object headerViewModel;

        /// <summary>
        /// Replacing this collection raises a change notification for the property. Changes inside
        /// the collection are reported by the collection itself.
        /// </summary>
        private MvxObservableCollection<CellGroupViewModel> sectionViewModels;

        private object footerViewModel;

        #endregion

        #region Properties

        public virtual object HeaderViewModel
        {
            get
            {
                return this.headerViewModel;
            }
            set
            {
                this.headerViewModel = value;
                this.RaisePropertyChanged(() => this.HeaderViewModel);
            }
        }

        public virtual MvxObservableCollection<CellGroupViewModel> SectionViewModels
        {
            get
            {
                return this.sectionViewModels;
            }
            set
            {
                this.sectionViewModels = value;
                this.RaisePropertyChanged(() => this.SectionViewModels);
            }
        }

        public virtual object FooterViewModel
        {
            get
            {
                return this.footerViewModel;
            }
            set
            {
                this.footerViewModel = value;
                this.RaisePropertyChanged(() => this.FooterViewModel);
            }
        }

        #endregion
    }
}
