// Stand-in for BestHTTP's HTTPManager and HTTPProxy (BestHTTP is not part of this build): the settings that HTTPRequest applies to HttpClient.
using System;
using BestHTTP.Logger;

namespace BestHTTP {
    public static class HTTPManager {
        public static byte MaxConnectionPerServer { get; set; } = 4;
        public static bool KeepAliveDefaultValue { get; set; } = true;
        public static TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
        public static TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(60);
        // No cache is kept either way.
        public static bool IsCachingDisabled { get; set; }
        public static HTTPProxy Proxy { get; set; }
        public static HTTPLogger Logger { get; set; } = new HTTPLogger();
    }

    public class HTTPProxy {
        public HTTPProxy(Uri address) {
            Address = address;
        }

        public Uri Address { get; private set; }

        // HttpClient always tunnels HTTPS through a proxy and sends plain HTTP to it, whatever this says.
        public bool IsTransparent { get; set; }
    }
}
