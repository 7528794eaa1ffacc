/*
 * Plain data holder pairing a promotion code name with its value.
 */
namespace Jalnotec.Commerce.Core.ViewModels
{   
    public class PromotionCodeViewModel
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
