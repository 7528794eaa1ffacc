namespace Jalnotec.Commerce.API.Models
{
    using System;

    /// <summary>
    /// The store's website and its mobile app look.
    /// </summary>
    public class Website : BaseModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string MobilePrimaryColor { get; set; }

        public string MobilePrivacyPolicyUrl { get; set; }

        public string MobileTermsOfUseUrl { get; set; }
    }
}
