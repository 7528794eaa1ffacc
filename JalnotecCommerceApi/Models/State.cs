/*
 * A state or province, by id, full name and abbreviation.
 */
namespace Jalnotec.Commerce.API.Models
{
    using System;

    public class State
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Abbreviation { get; set; }
    }
}
