/*
 * Bindable state of one menu row: its text, an image path with a tint colour, the command run when
 * the row is chosen, and flags for top and bottom dividers and a disclosure indicator. Each setter
 * stores its value and raises PropertyChanged for that property only, so changing one flag never
 * affects the others. All three flags start false, so a new row shows no dividers and no indicator
 * until they are set.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    using System.Drawing;
    using System.Windows.Input;
    using MvvmCross.ViewModels;

    public class DefaultMenuOptionViewModel : MvxViewModel
    {
        private string primaryText;
        private string imagePath;
        /// <summary>
        /// Starts as default(Color), the empty colour, until assigned.
        /// </summary>
        private Color imageTintColor;
        private ICommand actionLink;
        private bool shouldShowTopDivider;
        private bool shouldShowBottomDivider;
        private bool shouldPresentDiscloseIndicator;

        public string PrimaryText
        {
            get => this.primaryText;
            set
            {
                this.primaryText = value;
                this.RaisePropertyChanged(() => this.PrimaryText);
            }
        }

        public string ImagePath
        {
            get => this.imagePath;
            set
            {
                this.imagePath = value;
                this.RaisePropertyChanged(() => this.ImagePath);
            }
        }

        public Color ImageTintColor
        {
            get => this.imageTintColor;
            set
            {
                this.imageTintColor = value;
                this.RaisePropertyChanged(() => this.ImageTintColor);
            }
        }

        /// <summary>
        /// Typed as ICommand rather than as an MvvmCross command, so any command implementation can
        /// be assigned. Null is accepted and stored.
        /// </summary>
        public ICommand ActionLink
        {
            get => this.actionLink;
            set
            {
                this.actionLink = value;
                this.RaisePropertyChanged(() => this.ActionLink);
            }
        }

        public bool ShouldShowTopDivider
        {
            get => this.shouldShowTopDivider;
            set
            {
                this.shouldShowTopDivider = value;
                this.RaisePropertyChanged(() => this.ShouldShowTopDivider);
            }
        }

        public bool ShouldShowBottomDivider
        {
            get => this.shouldShowBottomDivider;
            set
            {
                this.shouldShowBottomDivider = value;
                this.RaisePropertyChanged(() => this.ShouldShowBottomDivider);
            }
        }

        public bool ShouldPresentDiscloseIndicator
        {
            get => this.shouldPresentDiscloseIndicator;
            set
            {
                this.shouldPresentDiscloseIndicator = value;
                this.RaisePropertyChanged(() => this.ShouldPresentDiscloseIndicator);
            }
        }
    }
}
