namespace Jalnotec.Commerce.API.Models
{
    /// <summary>
    /// Customer rules.
    /// </summary>
    public class CustomerSettings : BaseModel
    {
        public bool AllowOneTimeAddresses { get; set; }
    }
}
