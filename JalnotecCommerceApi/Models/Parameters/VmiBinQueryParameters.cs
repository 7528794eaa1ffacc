namespace Jalnotec.Commerce.API.Models.Parameters
{
    /// <summary>
    /// Bins of a VMI location. SearchCriteria matches a bin number or product number exactly,
    /// Filter matches part of the bin number, product number or description; expand "product"
    /// adds each bin's product.
    /// </summary>
    public class VmiBinQueryParameters : BaseVmiLocationQueryParameters
    {
        public string SearchCriteria { get; set; }

        public string Filter { get; set; }

        public string Expand { get; set; }
    }
}
