/*
 * A country, identified by Guid, with its name, abbreviation and the states that belong to it.
 */
namespace Jalnotec.Commerce.API.Models
{
    using System;
    using System.Collections.Generic;

    public class Country
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Abbreviation { get; set; }

        public List<State> States { get; set; }
    }
}
