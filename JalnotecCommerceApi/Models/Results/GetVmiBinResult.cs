namespace Jalnotec.Commerce.API.Models.Results
{
    using System.Collections.Generic;

    /// <summary>
    /// A page of the bins of a VMI location.
    /// </summary>
    public class GetVmiBinResult
    {
        public List<VmiBinModel> VmiBins { get; set; }

        public Pagination Pagination { get; set; }
    }
}
