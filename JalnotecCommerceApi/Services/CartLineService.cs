/*
 * Sends cart line adds, updates and deletes, and tracks add requests in a locked list of
 * cancellation sources. Each add registers its source, starts a fire-and-forget timer, and removes
 * the source when it ends. If the timer fires while any add is still listed, IsAddingToCartSlow
 * turns true; it turns false again when the last add leaves the list. Flag changes raise
 * OnIsAddingToCartSlowChange. Each update, each delete, and each uncancelled add that completes
 * without throwing then calls the base class's InvalidateCache.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Jalnotec.Commerce.API.Models;
    using Jalnotec.Commerce.API.Services.Interfaces;

    /// <summary>
    /// Lines of the current cart over /api/v1/carts/current/cartlines. Add requests are counted; one
    /// still pending after SlowAddDelay turns IsAddingToCartSlow on until all have finished.
    /// </summary>
    public class CartLineService : ServiceBase, ICartLineService
    {
        private const string CartLinesUrl = "/api/v1/carts/current/cartlines";
        private static readonly TimeSpan SlowAddDelay = TimeSpan.FromSeconds(3);

        private readonly object pendingLock = new object();
        /// <summary>
        /// Holds one entry per add in flight, and its Count is AddToCartRequestsCount. It is
        /// guarded by pendingLock because adds may finish on thread-pool threads after
        /// ConfigureAwait(false).
        /// </summary>
        private readonly List<CancellationTokenSource> pendingAdds = new List<CancellationTokenSource>();
        /// <summary>
        /// Read and written without the lock; it is changed only through SetAddingToCartSlow.
        /// </summary>
        private bool isAddingToCartSlow;

        public CartLineService(IClientService clientService, INetworkService networkService, ITrackingService trackingService, ICacheService cacheService)
            : base(clientService, networkService, trackingService, cacheService)
        {
        }

        public event EventHandler OnIsAddingToCartSlowChange;

        public int AddToCartRequestsCount
        {
            get
            {
                lock (pendingLock)
                {
                    return pendingAdds.Count;
                }
            }
        }

        public bool IsAddingToCartSlow => isAddingToCartSlow;

        public Task<CartLine> AddCartLine(AddCartLine addCartLine)
        {
            return TrackAdd(() => PostAsyncNoCache<CartLine>(CartLinesUrl, addCartLine));
        }

        public Task<List<CartLine>> AddCartLineCollection(IList<AddCartLine> addCartLines)
        {
            return TrackAdd(async () =>
            {
                var result = await PostAsyncNoCache<CartLineCollectionModel>(CartLinesUrl + "/batch", new CartLineCollectionRequest { CartLines = addCartLines });
                // A null response yields a null list instead of throwing.
                return result?.CartLines;
            });
        }

        public async Task<CartLine> UpdateCartLine(CartLine cartLine)
        {
            // A line without an Id cannot be addressed, so the method returns null with no request
            // and no cache invalidation.
            if (cartLine?.Id == null)
            {
                return null;
            }

            var result = await PatchAsyncNoCache<CartLine>(LineUrl(cartLine.Id), cartLine);
            // The cache is invalidated even when the server returned null, as long as the patch
            // did not throw.
            InvalidateCache();
            return result;
        }

        public async Task<bool> DeleteCartLine(CartLine cartLine)
        {
            if (cartLine?.Id == null)
            {
                return false;
            }

            var deleted = await DeleteAsyncNoCache(LineUrl(cartLine.Id));
            InvalidateCache();
            return deleted;
        }

        public void CancelAllAddCartLineTasks()
        {
            List<CancellationTokenSource> pending;
            lock (pendingLock)
            {
                // Cancellation can lead TrackAdd to remove its own entry. Cancelling a snapshot
                // taken under the lock keeps that removal from changing the list while it is being
                // enumerated.
                pending = new List<CancellationTokenSource>(pendingAdds);
            }

            foreach (var cancellation in pending)
            {
                cancellation.Cancel();
            }
        }

        private static string LineUrl(string cartLineId)
        {
            // Escaping keeps ids that contain "/" or "?" inside a single path segment.
            return $"{CartLinesUrl}/{Uri.EscapeDataString(cartLineId)}";
        }

        /// <summary>
        /// Runs an add request while it is counted as pending; a cancelled request answers default(T)
        /// at once (the server may still finish it).
        /// </summary>
        private async Task<T> TrackAdd<T>(Func<Task<T>> request) where T : class
        {
            // Each add gets its own source. Cancelling it both ends the wait below and stops this
            // add's WatchSlow delay.
            var cancellation = new CancellationTokenSource();
            lock (pendingLock)
            {
                pendingAdds.Add(cancellation);
            }

            // Not awaited: WatchSlow is async void and runs alongside the request.
            WatchSlow(cancellation.Token);
            try
            {
                var requestTask = request();
                // This delay never completes on its own; it only ends, as cancelled, when the
                // source is cancelled. That lets WhenAny act as a cancellable wait on the request.
                var cancelled = Task.Delay(Timeout.Infinite, cancellation.Token);
                var finished = await Task.WhenAny(requestTask, cancelled).ConfigureAwait(false);
                // If cancellation wins, the method returns null at once. The request task keeps
                // running, and its result or fault is not observed here.
                if (finished != requestTask)
                {
                    return null;
                }

                var result = await requestTask.ConfigureAwait(false);
                // Reached only when the request finished first and did not throw.
                InvalidateCache();
                return result;
            }
            finally
            {
                bool nonePending;
                lock (pendingLock)
                {
                    pendingAdds.Remove(cancellation);
                    nonePending = pendingAdds.Count == 0;
                }

                // Cancelling here stops this add's WatchSlow delay, so it cannot set the flag
                // after the add has ended.
                cancellation.Cancel();
                cancellation.Dispose();
                // The flag is cleared only when no add is left. For example, with two adds still
                // pending after 3 s, it stays true until the second one finishes.
                if (nonePending)
                {
                    SetAddingToCartSlow(false);
                }
            }
        }

        private async void WatchSlow(CancellationToken token)
        {
            try
            {
                await Task.Delay(SlowAddDelay, token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            // Checks the count of all pending adds at the moment the 3-second delay elapses, not
            // just this add.
            if (AddToCartRequestsCount > 0)
            {
                SetAddingToCartSlow(true);
            }
        }

        private void SetAddingToCartSlow(bool value)
        {
            // The event fires only on an actual change, on whichever thread made that change.
            if (isAddingToCartSlow == value)
            {
                return;
            }

            isAddingToCartSlow = value;
            OnIsAddingToCartSlowChange?.Invoke(this, EventArgs.Empty);
        }

        private class CartLineCollectionRequest
        {
            public IList<AddCartLine> CartLines { get; set; }
        }
    }
}
