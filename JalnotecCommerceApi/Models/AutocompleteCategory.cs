namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// A category suggested while typing; Subtitle is its parent category's name, if any.
    /// </summary>
    public class AutocompleteCategory
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public string Subtitle { get; set; }

        public string Image { get; set; }
    }
}
