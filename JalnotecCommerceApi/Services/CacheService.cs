/*
 * Keeps two kinds of entries in Akavache's LocalMachine blob cache, told apart by key prefix: raw
 * persisted byte arrays, and server response bodies wrapped in a JSON envelope with their store
 * time. Reads turn Akavache's observables into tasks through ToTask and map a missing key to null.
 * Response reads can also reject entries older than a given age. Invalidation removes only
 * response-prefixed keys, so persisted data outlives it.
 */
namespace Jalnotec.Commerce.API.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using Akavache;
    using Jalnotec.Commerce.API.Services.Interfaces;
    using Newtonsoft.Json;

    /// <summary>
    /// Cache on the app's blob cache: server responses (with the time they were stored) and data
    /// persisted by key.
    /// </summary>
    public class CacheService : ICacheService
    {
        private const string ResponsePrefix = "response:";
        private const string PersistedPrefix = "persisted:";

        /// <summary>
        /// Resolved on every access rather than held in a field, so each call uses whatever
        /// BlobCache.LocalMachine is at that moment.
        /// </summary>
        private IBlobCache Cache => BlobCache.LocalMachine;

        public async Task<byte[]> LoadPersistedData(string key)
        {
            return await GetBytes(PersistedPrefix + key).ConfigureAwait(false);
        }

        public Task PersistData(string key, byte[] data)
        {
            return ToTask(Cache.Insert(PersistedPrefix + key, data));
        }

        public async Task<string> GetCachedResponse(string key, TimeSpan? maxAge = null)
        {
            var bytes = await GetBytes(ResponsePrefix + key).ConfigureAwait(false);
            if (bytes == null)
            {
                return null;
            }

            var entry = JsonConvert.DeserializeObject<CachedResponse>(Encoding.UTF8.GetString(bytes));
            // Both sides of the age check are UTC. For example, an entry stored 10 minutes ago
            // with a maxAge of 5 minutes returns null, while passing no maxAge accepts any age. A
            // stored JSON "null" also gives null.
            if (entry == null || (maxAge.HasValue && DateTimeOffset.UtcNow - entry.StoredAt > maxAge.Value))
            {
                return null;
            }

            return entry.Body;
        }

        public Task SetCachedResponse(string key, string body)
        {
            var entry = new CachedResponse { StoredAt = DateTimeOffset.UtcNow, Body = body };
            return ToTask(Cache.Insert(ResponsePrefix + key, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(entry))));
        }

        public async Task InvalidateCachedResponses()
        {
            var keys = await ToTask(Cache.GetAllKeys()).ConfigureAwait(false);
            // The matching keys are copied with ToList before the loop, so the awaited
            // invalidations never iterate a sequence they may change. A null key list is treated
            // as empty.
            foreach (var key in (keys ?? Enumerable.Empty<string>()).Where(k => k.StartsWith(ResponsePrefix, StringComparison.Ordinal)).ToList())
            {
                await ToTask(Cache.Invalidate(key)).ConfigureAwait(false);
            }
        }

        private async Task<byte[]> GetBytes(string key)
        {
            try
            {
                return await ToTask(Cache.Get(key)).ConfigureAwait(false);
            }
            catch (KeyNotFoundException)
            {
                // A missing key surfaces as KeyNotFoundException. It is turned into null so that
                // both public read methods can simply test for null.
                return null;
            }
        }

        /// <summary>The last value of the observable (default when it completes empty).</summary>
        private static Task<T> ToTask<T>(IObservable<T> observable)
        {
            // RunContinuationsAsynchronously keeps awaiting code from running inline on the
            // observable's thread when the result is set. Only the last OnNext value is kept. An
            // observable that completes with no value yields default(T), and an error faults the
            // task.
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            var value = default(T);
            observable.Subscribe(new Observer<T>(
                next => value = next,
                error => completion.TrySetException(error),
                () => completion.TrySetResult(value)));
            return completion.Task;
        }

        private class CachedResponse
        {
            public DateTimeOffset StoredAt { get; set; }

            public string Body { get; set; }
        }

        /// <summary>
        /// Forwards each IObserver callback to the delegate given at construction, which lets
        /// ToTask subscribe with three plain lambdas.
        /// </summary>
        private class Observer<T> : IObserver<T>
        {
            private readonly Action<T> onNext;
            private readonly Action<Exception> onError;
            private readonly Action onCompleted;

            public Observer(Action<T> onNext, Action<Exception> onError, Action onCompleted)
            {
                this.onNext = onNext;
                this.onError = onError;
                this.onCompleted = onCompleted;
            }

            public void OnNext(T value) => onNext(value);

            public void OnError(Exception error) => onError(error);

            public void OnCompleted() => onCompleted();
        }
    }
}
