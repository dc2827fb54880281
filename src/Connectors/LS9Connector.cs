/*
 * Plain data holders for device firmware details and for firmware upgrade state and progress; only
 * FirmwareInfo is serializable.
 */
using UnityEngine;

using MsgPack;

namespace LyricSpeaker.Connectors {
    [System.Serializable]
    public class FirmwareInfo
    {
        public string ls_ver = "";
        public string proxy_ver = "";
        public string rssi = "";
    }

    public class UpgradeInfo {
        public UpgradeState state;
        public int progress;
    }
}
