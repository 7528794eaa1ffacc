/*
 * A plain holder for a single settable CanCancel flag, with no logic.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Settings
{
    public class DomainSelectParameter
    {
        public bool CanCancel { get; set; }
    }
}
