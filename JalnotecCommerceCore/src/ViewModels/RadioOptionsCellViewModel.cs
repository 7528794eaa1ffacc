/*
 * Models a cell with two on/off options. Each option raises a change notification when its IsOn
 * value is set. SwitchOption inverts both options together.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using MvvmCross.ViewModels;

    public class OptionViewModel : MvxViewModel
    {
        #region Members

        private bool isOn;

        #endregion

        #region Properties

        public bool IsOn
        {
            get
            {
                return this.isOn;
            }

            set
            {
                this.isOn = value;
                this.RaisePropertyChanged(() => this.IsOn);
            }
        }

        public string OptionName { get; set; }

        public int OptionId { get; set; }

        #endregion
    }

    public class RadioOptionsCellViewModel : DefaultActionCellViewModel
    {
        #region Properties

        public OptionViewModel FirstOption { get; set; }

        public OptionViewModel SecondOption { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Does nothing unless both options are set. Example: with the first option on and the
        /// second off, the first becomes off and the second on. Two options with the same value
        /// both flip to the other value.
        /// </summary>
        public void SwitchOption()
        {
            if (this.FirstOption != null && this.SecondOption != null)
            {
                this.FirstOption.IsOn = !this.FirstOption.IsOn;
                this.SecondOption.IsOn = !this.SecondOption.IsOn;
            }
        }

        #endregion
    }
}
