// Stand-in for the BestHTTP client library's response cache (BestHTTP.Caching). Not the real
// library: nothing is cached, so maintenance has nothing to do.
using System;

namespace BestHTTP.Caching
{
    public class HTTPCacheMaintananceParams
    {
        public HTTPCacheMaintananceParams(TimeSpan deleteOlder, ulong maxCacheSize)
        {
        }
    }

    public static class HTTPCacheService
    {
        /// <summary>There is no cache: nothing is removed.</summary>
        public static void BeginMaintainence(HTTPCacheMaintananceParams maintananceParam)
        {
        }
    }
}
