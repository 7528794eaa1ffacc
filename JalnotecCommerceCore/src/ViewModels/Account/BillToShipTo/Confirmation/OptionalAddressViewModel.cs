namespace Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Confirmation
{
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// Address cell that may be empty: with no Address the view shows the Hint instead, and a cell
    /// with an action opens the screen that picks or enters the address.
    /// </summary>
    public class OptionalAddressViewModel : DefaultActionCellViewModel
    {
        private Address address;
        private string hint;
        private bool isTitleHighlighted;

        public Address Address
        {
            get => this.address;
            set
            {
                this.address = value;
                this.RaisePropertyChanged(() => this.Address);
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
