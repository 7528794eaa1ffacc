/*
 * Text cell that can also be switched to multiline, with a change notification for that flag.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    public class DefaultTextViewCellViewModel : DefaultTextCellViewModel
    {
        private bool isMultiline;

        public bool IsMultiline
        {
            get => this.isMultiline;
            set
            {
                this.isMultiline = value;
                this.RaisePropertyChanged(() => this.IsMultiline);
            }
        }
    }
}
