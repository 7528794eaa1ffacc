/*
 * Tab positions numbered from 0, passed to IPlatformService.ShowTab to switch tabs.
 */
namespace Jalnotec.Commerce.Core.ViewModels.Menu
{
    public enum TabIndex
    {
        Shop = 0,

        Search = 1,

        Account = 2,

        Cart = 3
    }
}
