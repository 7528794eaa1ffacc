/*
 * A bindable checkout section item holding a type code, title, hint and optional action command,
 * plus a Value whose setter raises a change notification.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Checkout
{
    using System.Windows.Input;
    using MvvmCross.ViewModels;

    public class CheckoutSectionBaseItemViewModel : MvxViewModel
    {
        private string value;

        public int Type { get; set; }

        public string Title { get; set; }

        public virtual string Value
        {
            get => this.value;

            set
            {
                this.value = value;
                // Only Value notifies, so changing the other properties after binding does not
                // update the view.
                this.RaisePropertyChanged(() => this.Value);
            }
        }

        public string Hint { get; set; }

        public bool HasAction { get; set; }

        public ICommand ActionLink { get; set; }
    }
}
