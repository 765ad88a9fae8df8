/*
 * Lets Polly cache policies store values in the ASP.NET HttpRuntime cache.
 */
using System;
using System.Web;
using System.Web.Caching;
using Polly.Caching;
using Ttl = Polly.Caching.Ttl;

namespace RoomMate.Web.Domain
{
    public class AspNetClassicMemoryCacheProvider : ISyncCacheProvider
    {
        public void Put(string key, object value, Ttl ttl)
        {
            // A sliding TTL renews on each access and has no fixed end; otherwise the entry
            // expires at a fixed UTC time, now plus the timespan.
            if (ttl.SlidingExpiration)
            {
                HttpRuntime.Cache.Insert(key, value, null, Cache.NoAbsoluteExpiration, ttl.Timespan);
            }
            else
            {
                HttpRuntime.Cache.Insert(key, value, null, DateTime.UtcNow.Add(ttl.Timespan), Cache.NoSlidingExpiration);
            }
        }

        (bool, object) ISyncCacheProvider.TryGet(string key)
        {
            // A null lookup result is reported as a miss.
            var contains = HttpRuntime.Cache.Get(key);
            return (contains != null, contains);
        }
    }
}
