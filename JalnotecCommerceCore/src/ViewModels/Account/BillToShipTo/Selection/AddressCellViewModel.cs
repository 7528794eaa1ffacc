/*
 * Bindable state for one address cell: an Address plus a selected flag, on top of the
 * default-action cell base. Each setter stores the value and raises a property-changed
 * notification, even when the value is unchanged.
 */
using Jalnotec.Commerce.API.Models;

namespace Jalnotec.Commerce.Core.ViewModels.Account.BillToShipTo.Selection
{
    using System.Linq.Expressions;

    public class AddressCellViewModel : DefaultActionCellViewModel
    {
        private Address address;
        private bool isSelected;

        public Address Address
        {
            get => address;
            set
            {
                address = value;
                RaisePropertyChanged(() => Address);
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }
    }
}
