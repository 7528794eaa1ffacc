namespace Jalnotec.Commerce.Core.ViewModels.Selection
{
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// Cell for a picked item (a user, a sales rep, a customer) that may be empty: with no Item the
    /// view shows the Hint instead, and a cell with an action opens the screen that picks the item.
    /// </summary>
    public class OptionalCatalogTypeViewModel : DefaultActionCellViewModel
    {
        private CatalogTypeDto item;
        private string hint;
        private bool isTitleHighlighted;

        public CatalogTypeDto Item
        {
            get => this.item;
            set
            {
                this.item = value;
                this.RaisePropertyChanged(() => this.Item);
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
