/*
 * Modes for scanning: quick, count or create.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    public enum ScanningMode
    {
        Quick,

        Count,

        Create
    }
}
