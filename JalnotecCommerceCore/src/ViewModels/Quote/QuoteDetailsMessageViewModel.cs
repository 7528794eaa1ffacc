/*
 * Holds the display strings for one quote message, and each setter raises a change notification
 * for the view.
 */
using MvvmCross.ViewModels;

namespace Jalnotec.Commerce.Core.ViewModels.Quote
{
    /// <summary>
    /// No formatting happens here: each value is shown exactly as the caller assigns it.
    /// </summary>
    public class QuoteDetailsMessageViewModel : MvxViewModel
    {
        private string messageDateDisplay;
        public string MessageDateDisplay
        {
            get
            {
                return messageDateDisplay;
            }
            set
            {
                this.messageDateDisplay = value; this.RaisePropertyChanged(() => this.MessageDateDisplay);
            }
        }

        private string messageContent;
        public string MessageContent
        {
            get
            {
                return messageContent;
            }
            set
            {
                this.messageContent = value; this.RaisePropertyChanged(() => this.MessageContent);
            }
        }

        private string messageDateTitle;
        public string MessageDateTitle
        {
            get
            {
                return this.messageDateTitle;
            }
            set
            {
                this.messageDateTitle = value; this.RaisePropertyChanged(() => this.MessageDateTitle);
            }
        }
    }
}
