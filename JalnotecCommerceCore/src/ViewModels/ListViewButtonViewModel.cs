namespace Jalnotec.Commerce.Core.ViewModels
{
    using System.Windows.Input;

    /// <summary>
    /// A button shown as a row of a list, such as Save or Delete at the end of a form.
    /// </summary>
    public class ListViewButtonViewModel : BaseCellViewModel
    {
        private string buttonText;
        private ICommand buttonCommand;
        private bool isEnabled = true;

        public string ButtonText
        {
            get => this.buttonText;
            set
            {
                this.buttonText = value;
                this.RaisePropertyChanged(() => this.ButtonText);
            }
        }

        public ICommand ButtonCommand
        {
            get => this.buttonCommand;
            set
            {
                this.buttonCommand = value;
                this.RaisePropertyChanged(() => this.ButtonCommand);
            }
        }

        /// <summary>
        /// Enabled by default, unlike DefaultButtonViewModel.
        /// </summary>
        public bool IsEnabled
        {
            get => this.isEnabled;
            set
            {
                this.isEnabled = value;
                this.RaisePropertyChanged(() => this.IsEnabled);
            }
        }
    }
}
