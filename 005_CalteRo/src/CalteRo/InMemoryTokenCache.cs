/*
 * Backs an ADAL token cache with a process-wide MemoryCache, so that tokens for a client id
 * outlive any single cache object. Each cache stores two blobs: the unified state under the client
 * id and the ADAL v3 state under the client id plus "-V3". Both are loaded in the constructor and
 * before every access, and written back after an access that changed the cache. One static lock
 * serializes these loads and writes across all instances, and stored entries expire a day after
 * their last write.
 */
using Microsoft.Identity.Core.Cache;
using Tallerel;
using System.Runtime.Caching;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace CalteRo
{
    public class InMemoryTokenCache : TokenCache
    {
        /// <summary>
        /// Static, so it guards the shared storage for every instance and client id, not just this
        /// object.
        /// </summary>
        static readonly object FileLock = new object();
        public string ClientId { get; }

        public InMemoryTokenCache(string clientId)
        {
            AfterAccess = AfterAccessNotification;
            ClientId = clientId;
            BeforeAccess = BeforeAccessNotification;
            lock (FileLock)
            {
                var cacheData = new CacheData();

                cacheData.AdalV3State = ReadFromDictionaryIfExists(ClientId + "-V3");
                cacheData.UnifiedState = ReadFromDictionaryIfExists(ClientId);
                DeserializeAdalAndUnifiedCache(cacheData);
            }
        }

        public override void Clear()
        {
            base.Clear();
            
            InMemoryTokenCacheStorage.TryRemove(ClientId);
            InMemoryTokenCacheStorage.TryRemove(ClientId + "-V3");
        }

        // Triggered right before ADAL needs to access the cache.
        // Reload the cache from the persistent store in case it changed since the last access.
        void BeforeAccessNotification(TokenCacheNotificationArgs args)
        {
            lock (FileLock)
            {
                var cacheData = new CacheData();

                cacheData.AdalV3State = ReadFromDictionaryIfExists(ClientId + "-V3");
                cacheData.UnifiedState = ReadFromDictionaryIfExists(ClientId);
                DeserializeAdalAndUnifiedCache(cacheData);
            }
        }

        // Triggered right after ADAL accessed the cache.
        void AfterAccessNotification(TokenCacheNotificationArgs args)
        {
            // if the access operation resulted in a cache update
            if (HasStateChanged)
            {
                lock (FileLock)
                {
                    // reflect changes in the persistent store
                    CacheData cacheData = SerializeAdalAndUnifiedCache();
                    WriteToDictionaryIfNotNull(ClientId + "-V3", cacheData.AdalV3State);
                    WriteToDictionaryIfNotNull(ClientId, cacheData.UnifiedState);
                    // Cleared so that later accesses which change nothing skip the write.
                    HasStateChanged = false;
                }
            }
        }

        /// <summary>
        /// Returns null for an empty key or for a key not present in storage.
        /// </summary>
        private byte[] ReadFromDictionaryIfExists(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            if (!InMemoryTokenCacheStorage.ContainsKey(path))
            {
                return null;
            }

            return InMemoryTokenCacheStorage.GetValue(path);
        }

        /// <summary>
        /// A null blob removes the stored entry instead of storing null, so a state that serializes
        /// to null clears the old copy.
        /// </summary>
        private static void WriteToDictionaryIfNotNull(string path, byte[] blob)
        {
            if (blob == null)
            {
                InMemoryTokenCacheStorage.TryRemove(path);
            }
            else
            {
                InMemoryTokenCacheStorage.AddOrUpdate(path, blob);
            }
        }
    }

    public static class InMemoryTokenCacheStorage
    {
        /// <summary>
        /// Named with a fresh GUID, so this store is a separate MemoryCache instance rather than
        /// the default one.
        /// </summary>
        private static readonly global::System.Runtime.Caching.MemoryCache _cache = new MemoryCache(global::System.Guid.NewGuid().ToString());

        public static void TryRemove(string key)
        {
            _cache.Remove(key);
        }

        public static bool ContainsKey(string key)
        {
            var result = _cache.Contains(key);
            Log.Info(UncategorizedLogEvents.Uncategorized_199, $"Checked token for client: {key}. Token was found: {result}");
            return result;
        }

        public static byte[] AddOrUpdate(string key, byte[] blob)
        {
            Log.Info(UncategorizedLogEvents.Uncategorized_200, "Add token for client: " + key + ".");

            // Absolute expiry one day from now, reset on every write; entries not rewritten within
            // that day disappear, and the next load finds nothing.
            _cache.Set(key, blob, global::System.DateTimeOffset.Now.AddDays(1));
            return (byte[])_cache.Get(key);
        }

        public static byte[] GetValue(string key)
        {
            var result = (byte[])_cache.Get(key);

            Log.Info(UncategorizedLogEvents.Uncategorized_201, $"Token retrieved from cache. Client {key} | Has data: {result == null || result.Length != 0}");

            return result;
        }
    }
}
