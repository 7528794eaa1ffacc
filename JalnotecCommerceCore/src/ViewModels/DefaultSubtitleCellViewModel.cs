/*
 * Validating text cell with an added Title, which raises no change notification.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    public class DefaultSubtitleCellViewModel : BaseTextValidatableCellViewModel
    {
        public string Title { get; set; }
    }
}
