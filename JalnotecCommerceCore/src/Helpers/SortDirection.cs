/*
 * Ascending or descending order, used by sort-order attributes such as the invoice sort options.
 */
namespace Jalnotec.Commerce.Core.Helpers
{
    public enum SortDirection
    {
        Ascending,
        Descending,
    }
}
