/*
 * Bindable state for an error view shown when data fails to load: a message and an async retry
 * command supplied by the owner.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using MvvmCross.Commands;
    using MvvmCross.ViewModels;

    public class ErrorLoadingViewModel : MvxViewModel
    {
        private string dataLoadingFailMessage;
        private MvxAsyncCommand retryCommand;

        public string DataLoadingFailMessage
        {
            get => this.dataLoadingFailMessage;
            set
            {
                this.dataLoadingFailMessage = value;
                this.RaisePropertyChanged(() => this.DataLoadingFailMessage);
            }
        }

        /// <summary>
        /// Nothing here runs the command. Replacing it raises PropertyChanged so a bound control
        /// picks up the new one.
        /// </summary>
        public MvxAsyncCommand RetryCommand
        {
            get => this.retryCommand;
            set
            {
                this.retryCommand = value;
                this.RaisePropertyChanged(() => this.RetryCommand);
            }
        }
    }
}
