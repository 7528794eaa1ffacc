namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// An item to pick from a list by id: a user, a sales rep, a customer.
    /// </summary>
    public class CatalogTypeDto
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }
}
