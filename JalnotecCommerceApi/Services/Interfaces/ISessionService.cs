namespace Jalnotec.Commerce.API.Services.Interfaces
{
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;

    /// <summary>
    /// The visitor's current session on the store.
    /// </summary>
    public interface ISessionService
    {
        /// <summary>The session last read from (or written to) the server; null before the first read.</summary>
        Session CurrentSession { get; }

        /// <summary>Reads the session from the server (the cached copy when offline); null on failure.</summary>
        Task<Session> GetCurrentSession();

        /// <summary>Changes the session (bill-to, ship-to, fulfillment method, pick-up warehouse, language); the updated session, or null when refused.</summary>
        Task<Session> PatchSession(Session session);

        /// <summary>Forgets the current session and every cached response.</summary>
        void ClearCache();
    }
}
