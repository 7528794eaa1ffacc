/*
 * Bindable state of a single button: its caption, an enabled flag and an async command, each of
 * which raises PropertyChanged when assigned.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using MvvmCross.Commands;
    using MvvmCross.ViewModels;

    public class DefaultButtonViewModel : MvxViewModel
    {
        /// <summary>
        /// Starts false, so a new button is disabled until IsEnabled is set. This flag does not
        /// itself stop ButtonCommand from being executed.
        /// </summary>
        private bool isEnabled;

        private string buttonText;
        private MvxAsyncCommand buttonCommand;

        public bool IsEnabled
        {
            get => this.isEnabled;
            set
            {
                this.isEnabled = value;
                this.RaisePropertyChanged(() => this.IsEnabled);
            }
        }

        public string ButtonText
        {
            get => this.buttonText;
            set
            {
                this.buttonText = value;
                this.RaisePropertyChanged(() => this.ButtonText);
            }
        }

        public MvxAsyncCommand ButtonCommand
        {
            get => this.buttonCommand;
            set
            {
                this.buttonCommand = value;
                this.RaisePropertyChanged(() => this.ButtonCommand);
            }
        }
    }
}
