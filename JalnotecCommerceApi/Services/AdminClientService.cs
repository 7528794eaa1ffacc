namespace Jalnotec.Commerce.API.Services
{
    using System.Net;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Client for the content administrator's session: its own cookie jar and token, so the
    /// admin sign-in does not touch the shopper's.
    /// </summary>
    public class AdminClientService : IscClientService, IAdminClientService
    {
        private const string ContentModeSignatureCookieName = "cms_CurrentContentModeSignature";

        public Cookie CMSCurrentContentModeSignartureCookie
        {
            get
            {
                if (Url == null)
                {
                    return null;
                }

                var cookie = Cookies.GetCookies(Url)[ContentModeSignatureCookieName];
                return cookie == null ? null : new Cookie(cookie.Name, cookie.Value);
            }
        }
    }
}
