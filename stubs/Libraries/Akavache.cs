// Stand-in for Akavache (no registry serves it): only the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Akavache
{
    /// <summary>
    /// Where a platform keeps its cache files; registered in Splat by the platform. The in-memory
    /// caches here do not use it.
    /// </summary>
    public interface IFilesystemProvider
    {
    }

    /// <summary>
    /// A key/value cache of bytes with optional absolute expiry. Every call does its work at once;
    /// the returned observable replays the outcome, so it can be awaited (with System.Reactive.Linq)
    /// or ignored. A missing or expired key fails with KeyNotFoundException.
    /// </summary>
    public interface IBlobCache : IDisposable
    {
        IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null);

        IObservable<byte[]> Get(string key);

        IObservable<IEnumerable<string>> GetAllKeys();

        IObservable<Unit> Invalidate(string key);

        IObservable<Unit> InvalidateAll();

        IObservable<Unit> Flush();
    }

    public static class BlobCache
    {
        private static string applicationName = "Akavache";

        /// <summary>
        /// Names the app's cache; set before the caches are first used.
        /// </summary>
        public static string ApplicationName
        {
            get => applicationName;
            set => applicationName = value ?? throw new ArgumentNullException(nameof(value));
        }

        public static IBlobCache LocalMachine { get; set; } = new InMemoryBlobCache();

        public static IBlobCache UserAccount { get; set; } = new InMemoryBlobCache();

        public static IBlobCache Secure { get; set; } = new InMemoryBlobCache();

        public static IBlobCache InMemory { get; set; } = new InMemoryBlobCache();
    }

    /// <summary>
    /// Keeps entries in memory for the life of the process. Bytes are copied in and out.
    /// </summary>
    public class InMemoryBlobCache : IBlobCache
    {
        private readonly object gate = new object();
        private readonly Dictionary<string, (byte[] Data, DateTimeOffset? Expiration)> entries = new Dictionary<string, (byte[] Data, DateTimeOffset? Expiration)>();

        public IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null)
        {
            if (key == null)
            {
                return Observable.Throw<Unit>(new ArgumentNullException(nameof(key)));
            }

            lock (this.gate)
            {
                this.entries[key] = ((byte[])data?.Clone() ?? Array.Empty<byte>(), absoluteExpiration);
            }

            return Observable.Return(Unit.Default);
        }

        public IObservable<byte[]> Get(string key)
        {
            lock (this.gate)
            {
                if (key != null && this.entries.TryGetValue(key, out var entry))
                {
                    if (!IsExpired(entry.Expiration))
                    {
                        return Observable.Return((byte[])entry.Data.Clone());
                    }

                    this.entries.Remove(key);
                }
            }

            return Observable.Throw<byte[]>(new KeyNotFoundException($"The given key '{key}' was not present in the cache."));
        }

        public IObservable<IEnumerable<string>> GetAllKeys()
        {
            lock (this.gate)
            {
                return Observable.Return<IEnumerable<string>>(this.entries
                    .Where(e => !IsExpired(e.Value.Expiration))
                    .Select(e => e.Key)
                    .ToList());
            }
        }

        public IObservable<Unit> Invalidate(string key)
        {
            lock (this.gate)
            {
                if (key != null)
                {
                    this.entries.Remove(key);
                }
            }

            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> InvalidateAll()
        {
            lock (this.gate)
            {
                this.entries.Clear();
            }

            return Observable.Return(Unit.Default);
        }

        /// <summary>
        /// Nothing is pending in memory, so there is nothing to write.
        /// </summary>
        public IObservable<Unit> Flush()
        {
            return Observable.Return(Unit.Default);
        }

        public void Dispose()
        {
        }

        private static bool IsExpired(DateTimeOffset? expiration)
        {
            return expiration.HasValue && expiration.Value <= DateTimeOffset.UtcNow;
        }
    }

    /// <summary>
    /// Objects are kept as JSON (Newtonsoft, as the API models are written for it) under their key.
    /// </summary>
    public static class BlobCacheExtensions
    {
        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, DateTimeOffset? absoluteExpiration = null)
        {
            byte[] data;
            try
            {
                data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
            }
            catch (Exception e)
            {
                return Observable.Throw<Unit>(e);
            }

            return blobCache.Insert(key, data, absoluteExpiration);
        }

        public static IObservable<T> GetObject<T>(this IBlobCache blobCache, string key)
        {
            return blobCache.Get(key).Select(data => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data)));
        }

        public static IObservable<Unit> InvalidateObject<T>(this IBlobCache blobCache, string key)
        {
            return blobCache.Invalidate(key);
        }

        /// <summary>
        /// Returns the cached object, or runs fetchFunc, stores its result with the given expiry and
        /// returns it. A failed fetch stores nothing.
        /// </summary>
        public static IObservable<T> GetOrFetchObject<T>(this IBlobCache blobCache, string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null)
        {
            return GetOrFetchAsync(blobCache, key, fetchFunc, absoluteExpiration).ToObservable();
        }

        private static async Task<T> GetOrFetchAsync<T>(IBlobCache blobCache, string key, Func<Task<T>> fetchFunc, DateTimeOffset? absoluteExpiration)
        {
            try
            {
                return await blobCache.GetObject<T>(key);
            }
            catch (KeyNotFoundException)
            {
            }

            var value = await fetchFunc();
            await blobCache.InsertObject(key, value, absoluteExpiration);
            return value;
        }
    }
}

namespace Akavache.Sqlite3
{
    /// <summary>
    /// The SQLite-backed cache of the real library; here it keeps its entries in memory.
    /// </summary>
    public class SQLitePersistentBlobCache : InMemoryBlobCache
    {
    }
}
