/*
 * Cell that carries another view model as an object, together with a group title and a footer
 * flag. None of these properties raise change notifications.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    public class FlatListCellViewModel : BaseCellViewModel
    {
        public string GroupTitle { get; set; }

        public object ViewModel { get; set; }

        public bool IsFooter { get; set; }
    }
}
