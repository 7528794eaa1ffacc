namespace Jalnotec.Commerce.API.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// The promotions applied to a cart.
    /// </summary>
    public class PromotionCollectionModel : BaseModel
    {
        public List<Promotion> Promotions { get; set; }
    }
}
