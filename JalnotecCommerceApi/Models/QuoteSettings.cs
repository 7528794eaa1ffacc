namespace Jalnotec.Commerce.API.Models
{
    public class QuoteSettings : BaseModel
    {
        public bool JobQuoteEnabled { get; set; }

        /// <summary>How many days ahead a quote's expiration date may be set (0 = no limit).</summary>
        public int QuoteExpireDays { get; set; }
    }
}
