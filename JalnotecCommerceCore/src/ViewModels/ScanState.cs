/*
 * Scan outcome, with Idle first so that it is the default value.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    public enum ScanState
    {
        Idle,

        Success,

        Fail
    }
}
