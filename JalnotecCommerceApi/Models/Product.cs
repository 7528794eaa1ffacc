namespace Jalnotec.Commerce.API.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A catalog product as the server returns it; parts named in the query's expand are filled.
    /// </summary>
    public class Product : BaseModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string ShortDescription { get; set; }

        /// <summary>The product number.</summary>
        public string ERPNumber { get; set; }

        public string ProductCode { get; set; }

        public string ManufacturerItem { get; set; }

        /// <summary>The customer's own part number.</summary>
        public string CustomerName { get; set; }

        public string PackDescription { get; set; }

        public string PageTitle { get; set; }

        /// <summary>The product's page on the website.</summary>
        public string UrlSegment { get; set; }

        /// <summary>The product's page on the website (site relative).</summary>
        public string ProductDetailUrl { get; set; }

        /// <summary>The long description (HTML).</summary>
        public string HtmlContent { get; set; }

        public string SmallImagePath { get; set; }

        public string MediumImagePath { get; set; }

        public string LargeImagePath { get; set; }

        public Brand Brand { get; set; }

        /// <summary>The product's default unit of measure.</summary>
        public string UnitOfMeasure { get; set; }

        public string UnitOfMeasureDisplay { get; set; }

        public string UnitOfMeasureDescription { get; set; }

        /// <summary>The unit the pricing and availability were asked for.</summary>
        public string SelectedUnitOfMeasure { get; set; }

        public List<ProductUnitOfMeasure> ProductUnitOfMeasures { get; set; }

        /// <summary>Stock in the default unit of measure.</summary>
        public decimal QtyOnHand { get; set; }

        public AvailabilityDto Availability { get; set; }

        public ProductPriceDto Pricing { get; set; }

        public bool QuoteRequired { get; set; }

        public bool TrackInventory { get; set; }

        public bool CanAddToCart { get; set; }

        public bool IsConfigured { get; set; }

        public bool IsFixedConfiguration { get; set; }

        public ConfigurationDto ConfigurationDto { get; set; }

        /// <summary>True when the product is sold as variants (StyledProducts).</summary>
        public bool IsStyleProductParent { get; set; }

        public List<StyleTrait> StyleTraits { get; set; }

        public IList<StyledProduct> StyledProducts { get; set; }

        public List<ProductImage> ProductImages { get; set; }

        public IList<Document> Documents { get; set; }

        public IList<SpecificationDto> Specifications { get; set; }

        public IList<AttributeType> AttributeTypes { get; set; }

        /// <summary>Products to suggest with this one.</summary>
        public IList<Product> CrossSells { get; set; }

        /// <summary>Stock per warehouse in the selected unit (expand "warehouses").</summary>
        public List<WarehouseDto> Warehouses { get; set; }
    }
}
