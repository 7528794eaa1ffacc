namespace Jalnotec.Commerce.API.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A request to add a product to the current cart.
    /// </summary>
    public class AddCartLine : BaseModel
    {
        public Guid? ProductId { get; set; }

        public decimal QtyOrdered { get; set; }

        public string UnitOfMeasure { get; set; }

        public string Notes { get; set; }

        /// <summary>Options chosen for a configured product.</summary>
        public List<SectionOptionDto> SectionOptions { get; set; }
    }
}
