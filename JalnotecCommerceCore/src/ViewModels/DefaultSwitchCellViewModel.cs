/*
 * Bindable switch cell with a title, an on or off state and a flag for highlighting the title.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using System;

    public class DefaultSwitchCellViewModel : BaseCellViewModel
    {
        public event EventHandler<bool> OnSwitchValueChanged;

        private bool isEnabled;
        private bool isTitleHighlighted;

        public string Title { get; set; }

        public bool IsEnabled
        {
            get => this.isEnabled;
            set
            {
                this.isEnabled = value;
                this.RaisePropertyChanged(() => this.IsEnabled);
                // Fires on every assignment, including programmatic ones and ones that repeat the
                // current value. A handler that sets IsEnabled again will therefore trigger itself
                // again.
                this.OnSwitchValueChanged?.Invoke(this, value);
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
