/*
 * Holds an address with a title and icon name for display, and raises a property-change
 * notification on every set. Setters don't compare with the old value, so assigning the same value
 * still notifies bound views.
 */
using Jalnotec.Commerce.API.Models;
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Account
{
    public class AccountAddressViewModel : MvxViewModel
    {
        private Address _address;
        private string _iconName;
        private string _title;

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string IconName
        {
            get => _iconName;
            set
            {
                _iconName = value;
                RaisePropertyChanged(() => IconName);
            }
        }

        public Address Address
        {
            get => _address;
            set
            {
                _address = value;
                RaisePropertyChanged(() => Address);
            }
        }
    }
}
