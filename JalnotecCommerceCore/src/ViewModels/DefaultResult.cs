/*
 * Default result type, carrying only an IsCancel flag.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    public class DefaultResult
    {
        public bool IsCancel { get; set; }
    }
}
