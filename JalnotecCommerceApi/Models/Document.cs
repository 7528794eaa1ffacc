namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A file attached to a product (manual, data sheet...). FilePath may be site relative.
    /// </summary>
    public class Document
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string FilePath { get; set; }

        public string DocumentType { get; set; }
    }
}
