namespace Jalnotec.Commerce.API.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Extra named values of a model (see BaseModel.Properties).
    /// </summary>
    public class Properties : Dictionary<string, string>
    {
    }
}
