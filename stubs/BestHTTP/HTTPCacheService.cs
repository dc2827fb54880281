// Stand-in for BestHTTP's cache service (BestHTTP is not part of this build): no cache is kept, so it is always empty.
using System;

namespace BestHTTP.Caching {
    public sealed class HTTPCacheMaintananceParams {
        public HTTPCacheMaintananceParams(TimeSpan deleteOlder, ulong maxCacheSize) {
            DeleteOlder = deleteOlder;
            MaxCacheSize = maxCacheSize;
        }

        public TimeSpan DeleteOlder { get; private set; }
        public ulong MaxCacheSize { get; private set; }
    }

    public static class HTTPCacheService {
        public static ulong GetCacheSize() {
            return 0;
        }

        public static int GetCacheEntityCount() {
            return 0;
        }

        public static void BeginMaintainence(HTTPCacheMaintananceParams maintananceParam) {
        }

        public static void BeginClear() {
        }
    }
}
