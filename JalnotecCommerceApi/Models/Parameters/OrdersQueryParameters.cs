namespace Jalnotec.Commerce.API.Models.Parameters
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Query for a page of the user's orders.
    /// </summary>
    public class OrdersQueryParameters
    {
        public int? Page { get; set; }

        public int? PageSize { get; set; }

        /// <summary>Comma-separated sort values of OrderSortOrder, e.g. "OrderDate DESC,OrderNumber DESC".</summary>
        public string Sort { get; set; }

        /// <summary>Text matched against order numbers and the PO number.</summary>
        public string Search { get; set; }

        /// <summary>ERP status codes to keep (see OrderStatusMapping); empty keeps all.</summary>
        public List<string> Status { get; set; }

        public bool VmiOrdersOnly { get; set; }

        public Guid? VmiLocationId { get; set; }
    }
}
