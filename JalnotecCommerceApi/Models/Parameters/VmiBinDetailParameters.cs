namespace Jalnotec.Commerce.API.Models.Parameters
{
    using System;

    /// <summary>
    /// One bin of a VMI location.
    /// </summary>
    public class VmiBinDetailParameters
    {
        public Guid VmiLocationId { get; set; }

        public Guid VmiBinId { get; set; }
    }
}
