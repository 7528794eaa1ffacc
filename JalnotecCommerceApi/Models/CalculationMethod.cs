namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// A way to price quote lines by percent (e.g. a discount off list, a markup on cost), with
    /// the limits the percent must keep (as text, empty when there is none).
    /// </summary>
    public class CalculationMethod
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Value { get; set; }

        public string MaximumDiscount { get; set; }

        public string MinimumMargin { get; set; }
    }
}
