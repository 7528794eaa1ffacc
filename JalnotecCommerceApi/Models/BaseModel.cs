namespace Jalnotec.Commerce.API.Models
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    /// <summary>
    /// Base of the server's models: extra named properties the server adds, and Clone.
    /// </summary>
    public abstract class BaseModel : ICloneable
    {
        /// <summary>Extra named values the store adds to a model.</summary>
        public Dictionary<string, string> Properties { get; set; }

        /// <summary>A deep copy (through JSON) of this model.</summary>
        public object Clone()
        {
            var json = JsonConvert.SerializeObject(this);
            return JsonConvert.DeserializeObject(json, GetType());
        }
    }
}
