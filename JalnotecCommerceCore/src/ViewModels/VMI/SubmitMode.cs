/*
 * What a submission sends: either a count or an order.
 */
namespace Jalnotec.Commerce.Core.ViewModels.VMI
{
    public enum SubmitMode
    {
        Count,

        Order
    }
}
