/*
 * Carries the page title and web address for WebContentViewModel.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Order
{
    public class WebContentViewModelParameter
    {
        public string Title { get; set; }

        public string WebUrl { get; set; }
    }
}
