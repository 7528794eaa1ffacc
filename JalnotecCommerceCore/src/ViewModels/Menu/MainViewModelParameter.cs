/*
 * Carries the tab that MainViewModel should select when it opens.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Menu
{
    public class MainViewModelParameter
    {
        public TabIndex SelectedTab { get; set; }
    }
}
