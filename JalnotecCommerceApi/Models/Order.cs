namespace Jalnotec.Commerce.API.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A placed order with its addresses, totals and (on the detail call) lines, shipments and
    /// promotions.
    /// </summary>
    public class Order : BaseModel
    {
        public string Id { get; set; }

        /// <summary>The number shown for the order: the ERP number when there is one, else the web number.</summary>
        public string OrderNumber { get; set; }

        public string WebOrderNumber { get; set; }

        public string ErpOrderNumber { get; set; }

        public DateTimeOffset OrderDate { get; set; }

        /// <summary>The ERP status code (see OrderStatusMapping).</summary>
        public string Status { get; set; }

        public string StatusDisplay { get; set; }

        public string CustomerPO { get; set; }

        public string Terms { get; set; }

        public string ShipCode { get; set; }

        public string ShipViaDescription { get; set; }

        /// <summary>"Ship" or "PickUp"; empty means ship.</summary>
        public string FulfillmentMethod { get; set; }

        public string Notes { get; set; }

        public DateTime? RequestedDeliveryDateDisplay { get; set; }

        public string CurrencySymbol { get; set; }

        public decimal OrderSubTotal { get; set; }

        public string OrderSubTotalDisplay { get; set; }

        public decimal OrderDiscountAmount { get; set; }

        public string OrderDiscountAmountDisplay { get; set; }

        public decimal ShippingCharges { get; set; }

        public string ShippingChargesDisplay { get; set; }

        public decimal HandlingCharges { get; set; }

        public string HandlingChargesDisplay { get; set; }

        public decimal OtherCharges { get; set; }

        public string OtherChargesDisplay { get; set; }

        public decimal TotalTax { get; set; }

        public string TotalTaxDisplay { get; set; }

        public decimal OrderTotal { get; set; }

        public string OrderTotalDisplay { get; set; }

        public string BillToCompanyName { get; set; }

        public string BillToAddress1 { get; set; }

        public string BillToAddress2 { get; set; }

        public string BillToCity { get; set; }

        public string BillToState { get; set; }

        public string BillToPostalCode { get; set; }

        public string ShipToCompanyName { get; set; }

        public string ShipToAddress1 { get; set; }

        public string ShipToAddress2 { get; set; }

        public string ShipToCity { get; set; }

        public string ShipToState { get; set; }

        public string ShipToPostalCode { get; set; }

        /// <summary>The VMI location the order was made for, if any.</summary>
        public Guid? VmiLocationId { get; set; }

        public bool CanAddToCart { get; set; }

        // Display flags and labels the app fills in from the order settings.

        public bool ShowWebOrderNumber { get; set; }

        public bool ShowPoNumber { get; set; }

        public bool ShowTermsCode { get; set; }

        public string OrderNumberLabel { get; set; }

        public string WebOrderNumberLabel { get; set; }

        public string PONumberLabel { get; set; }

        public List<OrderLine> OrderLines { get; set; }

        public List<ShipmentPackageDto> ShipmentPackages { get; set; }

        public List<Promotion> OrderPromotions { get; set; }
    }
}
