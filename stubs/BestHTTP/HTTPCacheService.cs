// Stand-in for the BestHTTP client library's response cache (BestHTTP.Caching). Not the real
// library: nothing is cached, so maintenance has nothing to do.
using System;

namespace BestHTTP.Caching
{
    public class HTTPCacheMaintananceParams
    {
        public HTTPCacheMaintananceParams(TimeSpan deleteOlder, ulong maxCacheSize)
        {
            DeleteOlder = deleteOlder;
            MaxCacheSize = maxCacheSize;
        }

        public TimeSpan DeleteOlder { get; private set; }

        public ulong MaxCacheSize { get; private set; }
    }

    public static class HTTPCacheService
    {
        /// <summary>There is no cache: the parameters are accepted and nothing is removed.</summary>
        public static void BeginMaintainence(HTTPCacheMaintananceParams maintananceParam)
        {
            if (maintananceParam == null)
            {
                throw new ArgumentNullException("maintananceParam");
            }
        }
    }
}
