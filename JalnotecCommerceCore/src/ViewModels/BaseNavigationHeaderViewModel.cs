/*
 * Holds the bindable state of a navigation header: a title, whether a back button shows, and left
 * and right buttons that each have a caption and an async command. Every setter stores the value
 * and raises PropertyChanged without checking equality, so assigning the same value still notifies
 * bound views.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using MvvmCross.Commands;
    using MvvmCross.ViewModels;

    public class BaseNavigationHeaderViewModel : MvxViewModel
    {
        private string title;
        private bool hasBackButton;
        private string leftButtonTitle;
        /// <summary>
        /// Commands are replaced as whole objects, and the notification lets a bound button pick up
        /// the new command. A null command is stored as given.
        /// </summary>
        private MvxAsyncCommand leftButtonCommand;
        private string rightButtonTitle;
        private MvxAsyncCommand rightButtonCommand;

        public string Title
        {
            get => this.title;
            set
            {
                this.title = value;
                this.RaisePropertyChanged(() => this.Title);
            }
        }

        public bool HasBackButton
        {
            get => this.hasBackButton;
            set
            {
                this.hasBackButton = value;
                this.RaisePropertyChanged(() => this.HasBackButton);
            }
        }

        public string LeftButtonTitle
        {
            get => this.leftButtonTitle;
            set
            {
                this.leftButtonTitle = value;
                this.RaisePropertyChanged(() => this.LeftButtonTitle);
            }
        }

        public MvxAsyncCommand LeftButtonCommand
        {
            get => this.leftButtonCommand;
            set
            {
                this.leftButtonCommand = value;
                this.RaisePropertyChanged(() => this.LeftButtonCommand);
            }
        }

        public string RightButtonTitle
        {
            get => this.rightButtonTitle;
            set
            {
                this.rightButtonTitle = value;
                this.RaisePropertyChanged(() => this.RightButtonTitle);
            }
        }

        public MvxAsyncCommand RightButtonCommand
        {
            get => this.rightButtonCommand;
            set
            {
                this.rightButtonCommand = value;
                this.RaisePropertyChanged(() => this.RightButtonCommand);
            }
        }
    }
}
