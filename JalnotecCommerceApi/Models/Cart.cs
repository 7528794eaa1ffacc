namespace Jalnotec.Commerce.API.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A cart: the current one (Status "Cart"), a saved order ("Saved"), or one sent as an order,
    /// for approval or as a requisition. Totals are worked out by the server.
    /// </summary>
    public class Cart : BaseModel
    {
        public string Id { get; set; }

        /// <summary>The name of a <see cref="CartStatus"/> value.</summary>
        public string Status { get; set; }

        /// <summary>Web order number; set once the cart is submitted.</summary>
        public string OrderNumber { get; set; }

        public string ErpOrderNumber { get; set; }

        /// <summary>When the cart was saved or submitted (created, for the current cart).</summary>
        public DateTimeOffset? OrderDate { get; set; }

        public string PoNumber { get; set; }

        public string Notes { get; set; }

        /// <summary>Codes of the promotions applied, comma separated.</summary>
        public string PromotionCode { get; set; }

        public string CurrencySymbol { get; set; }

        public BillTo BillTo { get; set; }

        public ShipTo ShipTo { get; set; }

        public CarrierDto Carrier { get; set; }

        public ShipViaDto ShipVia { get; set; }

        /// <summary>Carriers that can ship the cart (expand "carriers").</summary>
        public IList<CarrierDto> Carriers { get; set; }

        public PaymentMethodDto PaymentMethod { get; set; }

        /// <summary>Payment methods and card details (expand "paymentoptions").</summary>
        public PaymentOptionsDto PaymentOptions { get; set; }

        public string RequestedPickUpDate { get; set; }

        public string RequestedDeliveryDate { get; set; }

        public int LineCount { get; set; }

        public decimal TotalQtyOrdered { get; set; }

        /// <summary>Sum of the line totals.</summary>
        public decimal OrderSubTotal { get; set; }

        public string OrderSubTotalDisplay { get; set; }

        /// <summary>Promotion discounts taken off the order (shipping discounts are in ShippingAndHandling).</summary>
        public decimal OrderDiscountAmount { get; set; }

        public string OrderDiscountAmountDisplay { get; set; }

        public decimal ShippingAndHandling { get; set; }

        public string ShippingAndHandlingDisplay { get; set; }

        public decimal TotalTax { get; set; }

        public string TotalTaxDisplay { get; set; }

        /// <summary>OrderSubTotal - OrderDiscountAmount + ShippingAndHandling + TotalTax.</summary>
        public decimal OrderGrandTotal { get; set; }

        public string OrderGrandTotalDisplay { get; set; }

        public List<CartLine> CartLines { get; set; }

        public bool HasInsufficientInventory { get; set; }

        public bool CanCheckOut { get; set; }

        public bool CanSaveOrder { get; set; }

        public bool CanRequestQuote { get; set; }

        /// <summary>The user submits requisitions instead of orders.</summary>
        public bool CanRequisition { get; set; }

        /// <summary>Orders of this user wait for approval; checkout sends them as AwaitingApproval.</summary>
        public bool RequiresApproval { get; set; }

        public bool IsAwaitingApproval { get; set; }
    }
}
