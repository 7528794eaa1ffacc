/*
 * Reads and changes the visitor's session through the shared JSON helpers and keeps the last good
 * copy in CurrentSession. Each session that is stored goes through SetCurrentSession, which
 * compares it with the one seen before. ClearCache forgets the held copy but keeps that comparison
 * key.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Jalnotec.Commerce.API.Services.Messages;
    using MvvmCross.Plugin.Messenger;

    /// <summary>
    /// Keeps the current session. Publishes SessionChangedMessage when the user, bill-to, ship-to
    /// or language changes, and when the app drops the session it held (ClearCache, as it does on
    /// sign-in, sign-out and a customer or language change), and SessionFulfillmentMethodUpdatedMessage
    /// when the fulfillment method is changed.
    /// </summary>
    public class SessionService : ServiceBase, ISessionService
    {
        private const string CurrentSessionUrl = "/api/v1/sessions/current";

        private readonly IMvxMessenger messenger;
        /// <summary>
        /// Null until the first session is stored, so that first read records the key without
        /// publishing a change.
        /// </summary>
        private string lastSessionKey;

        public SessionService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService, IMvxMessenger messenger)
            : base(clientService, networkService, trackingService, cacheService)
        {
            this.messenger = messenger;
        }

        public Session CurrentSession { get; private set; }

        public async Task<Session> GetCurrentSession()
        {
            // When offline or after a server error this is the cached copy; a null result leaves
            // CurrentSession as it was.
            var session = await GetAsyncWithCachedResponse<Session>(CurrentSessionUrl).ConfigureAwait(false);
            if (session != null)
            {
                SetCurrentSession(session);
            }

            return session;
        }

        public async Task<Session> PatchSession(Session session)
        {
            if (session == null)
            {
                return null;
            }

            // Captured before the patch because SetCurrentSession overwrites CurrentSession; if
            // nothing was held yet it is null, so any returned method counts as a change.
            var previousFulfillmentMethod = CurrentSession?.FulfillmentMethod;
            var patched = await PatchAsyncNoCache<Session>(CurrentSessionUrl, session).ConfigureAwait(false);
            if (patched == null)
            {
                return null;
            }

            // Prices, carts, content and messages may all depend on the session.
            InvalidateCache();
            SetCurrentSession(patched);
            if (!string.Equals(previousFulfillmentMethod, patched.FulfillmentMethod, StringComparison.OrdinalIgnoreCase))
            {
                messenger?.Publish(new SessionFulfillmentMethodUpdatedMessage(this));
            }

            return patched;
        }

        public void ClearCache()
        {
            // Publishes only when a session was actually dropped, so repeated calls stay quiet.
            var held = CurrentSession != null;
            CurrentSession = null;
            InvalidateCache();
            if (held)
            {
                messenger?.Publish(new SessionChangedMessage(this));
            }
        }

        private void SetCurrentSession(Session session)
        {
            CurrentSession = session;
            // Null parts join as empty text. For example, user "a", bill-to 1, no ship-to and
            // language 2 give "a|1||2".
            var key = string.Join("|", session.UserName, session.BillTo?.Id, session.ShipTo?.Id, session.Language?.Id);
            // lastSessionKey is not cleared by ClearCache, so after a clear the next read is still
            // compared with the session held before.
            var changed = lastSessionKey != null && lastSessionKey != key;
            lastSessionKey = key;
            if (changed)
            {
                messenger?.Publish(new SessionChangedMessage(this));
            }
        }
    }
}
