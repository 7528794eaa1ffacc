/*
 * Empty class used as the parameter type by view models that need no input, as in the non-generic
 * BaseDynamicContentViewModel.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{
    public class DefaultParameter
    {
    }
}
