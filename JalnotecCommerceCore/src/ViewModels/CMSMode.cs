/*
 * Content management mode, Classic or Spire, with the fixed values 0 and 1.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    public enum CMSMode
    {
       Classic = 0,

       Spire = 1
    }
}
