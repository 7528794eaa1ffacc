/*
 * Footer for the quote details screen: holds the submit, delete, decline and accept commands that
 * the owning view model assigns, plus the flags and titles the view binds to. Submit and delete
 * show only when their command is set and the shared CanBeSubmittedOrDeleted flag is true. Decline
 * and accept each combine their own flag with whether their command is set.
 */
using Jalnotec.Commerce.Core.Services;
using Jalnotec.Commerce.Core.Services.Constants;
using MvvmCross.ViewModels;
using System.Windows.Input;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    public class QuoteDetailsFooterViewModel : MvxViewModel
    {
        public ICommand SubmitCommand { get; set; }
        public ICommand DeleteCommand { get; set; }
        public ICommand DeclineCommand { get; set; }
        public ICommand AcceptCommand { get; set; }
        /// <summary>
        /// Assigning SubmitCommand raises no notification, so bound views re-read this only when
        /// CanBeSubmittedOrDeleted changes.
        /// </summary>
        public bool CanBeSubmitCommand => SubmitCommand != null && CanBeSubmittedOrDeleted;
        public bool CanBeDeleteCommand => DeleteCommand != null && CanBeSubmittedOrDeleted;
        
        private bool canBeSubmittedOrDeleted;
        public bool CanBeSubmittedOrDeleted
        {
            get
            {
                return canBeSubmittedOrDeleted;
            }
            set
            {
                // The setter also raises changes for the two derived properties, because their
                // values depend on this flag.
                this.canBeSubmittedOrDeleted = value; this.RaisePropertyChanged(() => this.CanBeSubmittedOrDeleted);
                this.RaisePropertyChanged(() => this.CanBeSubmitCommand);
                this.RaisePropertyChanged(() => this.CanBeDeleteCommand);
            }
        }

        private bool canBeDeclined;
        public bool CanBeDeclined
        {
            get
            {
                // Reads false whenever DeclineCommand is null, whatever flag was stored.
                return canBeDeclined && DeclineCommand != null;
            }
            set
            {
                this.canBeDeclined = value; this.RaisePropertyChanged(() => this.CanBeDeclined);
            }
        }

        private bool canBeAccepted;
        public bool CanBeAccepted
        {
            get
            {
                return canBeAccepted && AcceptCommand != null;
            }
            set
            {
                this.canBeAccepted = value; this.RaisePropertyChanged(() => this.CanBeAccepted);
            }
        }

        private string submitTitle;
        public string SubmitTitle
        {
            get
            {
                // A null or empty value falls back to the localized default, which is cached
                // without a notification. Setting an empty string brings the default back on the
                // next read.
                if (string.IsNullOrEmpty(submitTitle))
                {
                    submitTitle = LocalizationConstants.Keyword.SubmitQuoteType.Localized();
                }
                return submitTitle;
            }
            set
            {
                this.submitTitle = value; this.RaisePropertyChanged(() => this.SubmitTitle);
            }
        }


        private string deleteTitle;
        public string DeleteTitle
        {
            get
            {
                // Same fallback as SubmitTitle: the localized default is used whenever the stored
                // title is null or empty.
                if (string.IsNullOrEmpty(deleteTitle))
                {
                    deleteTitle = LocalizationConstants.Keyword.DeleteQuoteType.Localized();
                }
                return deleteTitle;
            }
            set
            {
                this.deleteTitle = value; this.RaisePropertyChanged(() => this.DeleteTitle);
            }
        }

        /// <summary>
        /// Computed on every read, so it follows the current localization but raises no change
        /// notification.
        /// </summary>
        public string DeclineTitle => LocalizationConstants.Keyword.DeclineQuoteType.Localized();
        public string AcceptTitle => LocalizationConstants.Keyword.AcceptQuoteType.Localized();
    }
}
