/*
 * Parses the csv and SSID once in the constructor into a map from interface number to status code.
 * The properties and GetStatus only read that map, and any interface the csv does not list reads
 * as status 0.
 */
using System;
using System.Collections.Generic;

namespace LyricSpeaker.Net
{
    /// <summary>
    /// Network interfaces of the speaker, from /ls/network-status [csv, ssid].
    /// The csv is a leading field, then "#"-separated "interface,status" pairs,
    /// e.g. "1#1,1#2,0#3,0#4,0": interface 1 (WLAN) is up, 2 (WAC setup) and the others are down.
    /// </summary>
    public class NetworkStatus
    {
        public const int WLAN = 1;
        public const int WAC = 2;

        private readonly Dictionary<int, int> _interfaces = new Dictionary<int, int>();

        public string SSID { get; private set; }

        public bool IsWLANEnabled
        {
            get { return GetStatus(WLAN) == 1; }
        }

        public bool IsWACEnabled
        {
            get { return GetStatus(WAC) == 1; }
        }

        public NetworkStatus(string csv, string ssid)
        {
            // A null SSID is kept as "", so SSID is never null.
            SSID = ssid ?? "";

            var fields = (csv ?? "").Split('#');
            // Starts at 1 to skip the leading field. "1#1,1#2,0" splits into "1", "1,1" and "2,0",
            // giving {1:1, 2:0}.
            for (int i = 1; i < fields.Length; i++)
            {
                var pair = fields[i].Split(',');
                int iface, status;
                // Pairs that do not have exactly two integer parts are skipped silently. A
                // repeated interface keeps its last status.
                if (pair.Length == 2 && int.TryParse(pair[0].Trim(), out iface) && int.TryParse(pair[1].Trim(), out status))
                {
                    _interfaces[iface] = status;
                }
            }
        }

        public int GetStatus(int iface)
        {
            int status;
            // An absent interface reads as 0, so IsWLANEnabled and IsWACEnabled are false for it.
            return _interfaces.TryGetValue(iface, out status) ? status : 0;
        }

        public override string ToString()
        {
            var pairs = new List<string>();
            foreach (var kv in _interfaces)
            {
                pairs.Add(string.Format("{0}={1}", kv.Key, kv.Value));
            }
            return string.Format("[NetworkStatus SSID={0}, {1}]", SSID, string.Join(", ", pairs.ToArray()));
        }
    }
}
