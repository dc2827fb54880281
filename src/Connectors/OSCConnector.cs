/*
 * Bridges an OSC peer to the connector events. A UnityOSC server hands each packet to
 * OnPacketReceived, which flattens bundles and queues every message under a lock. Update drains
 * that queue on the main thread, logging each message and dispatching it by address to the
 * matching NotifyOn call. Outgoing commands go through an OSCClient to one host and port. Init
 * must run first: Awake disables the component, and Init creates the server, client and queue and
 * then re-enables it. Subclasses change the dispatch by overriding ProcessMessage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using UnityOSC;
using LyricSpeaker.Syro;
using LyricSpeaker.Core;
using log4net;

namespace LyricSpeaker.Connectors
{
    public class OSCConnector : BaseConnector
    {
        private static readonly log4net.ILog log = LogManager.GetLogger(typeof(OSCConnector));

        /// <summary>
        /// Pairs a single queued message with the local time it was queued at.
        /// </summary>
        protected struct ReceivedMessage
        {
            public DateTime time;
            public OSCPacket packet;
        }

        OSCServer _server;

        protected OSCClient _client;

        List<ReceivedMessage> _messageQueue;

        /// <summary>
        /// Holds the last source reported by /ls/current-source so that repeats can be suppressed;
        /// it starts at the default SourceType value.
        /// </summary>
        SourceType _currentSource;

        /// <summary>
        /// Sets up both directions of traffic before enabling the component, so the first Update
        /// already finds a created queue.
        /// </summary>
        public void Init(int receiveFromPort = 1556, int sendToPort = 1557, string sendToHost = "127.0.0.1")
        {
            log.InfoFormat("Server started with port {0}", receiveFromPort);
            _server = new OSCServer(receiveFromPort);
            _server.PacketReceivedEvent += OnPacketReceived;

            _client = new OSCClient(IPAddress.Parse(sendToHost), sendToPort);

            _messageQueue = new List<ReceivedMessage>();

            enabled = true;
        }

        /// <summary>
        /// Runs in the server's receive callback, and its lock pairs with the one in Update. A
        /// bundle's elements are queued one by one, so ProcessMessage only ever sees single
        /// messages that carry an Address.
        /// </summary>
        private void OnPacketReceived(OSCServer server, OSCPacket packet)
        {
            lock (_messageQueue)
            {
                if (packet.IsBundle())
                    foreach (OSCMessage msg in (List<object>)packet.Data)
                        _messageQueue.Add(new ReceivedMessage { time = DateTime.Now, packet = msg });
                else
                    _messageQueue.Add(new ReceivedMessage { time = DateTime.Now, packet = packet });
            }
        }

        /// <summary>
        /// Keeps Update from running until Init has created the queue; locking on the still-null
        /// queue would throw ArgumentNullException.
        /// </summary>
        void Awake()
        {
            // set to false until we receive call to Init()
            enabled = false;
        }

        /// <summary>
        /// Drains every queued message in arrival order each frame. Handlers run while the lock is
        /// held, so the receive callback waits at its own lock until the drain finishes. If a
        /// handler throws, the current message has already been removed and the rest stay queued
        /// for the next frame.
        /// </summary>
        void Update()
        {
            lock (_messageQueue)
            {
                while (_messageQueue.Count > 0)
                {
                    var message = _messageQueue[0];
                    _messageQueue.RemoveAt(0);

                    DumpMessage(message.packet);

                    ProcessMessage(message);
                }
            }
        }

        /// <summary>
        /// Closes the listening server at exit; this relies on Init having created it.
        /// </summary>
        void OnApplicationQuit()
        {
            _server.Close();
        }

        /// <summary>
        /// Dispatches on the exact address string, and unknown addresses are dropped silently.
        /// Arguments are read from packet.Data by position and cast directly. A missing argument
        /// therefore throws ArgumentOutOfRangeException, and a boxed value of another type, such as
        /// a float where an int is expected, throws InvalidCastException.
        /// </summary>
        protected virtual void ProcessMessage(ReceivedMessage message)
        {
            var packet = message.packet;
            var address = packet.Address;
            switch (address)
            {
                case "/ls/network-status":
                    // Both arguments are converted to strings and handed to Net.NetworkStatus to
                    // interpret.
                    var status = new Net.NetworkStatus(((List<object>)packet.Data)[0].ToString(), ((List<object>)packet.Data)[1].ToString());
                    NotifyOnNetworkStatus(status);
                    break;

                case "/ls/network-config-status":
                    NotifyOnNetworkConfigStatus((NetworkConfigStatus)((List<object>)packet.Data)[0]);
                    break;

                case "/ls/current-source":
                    // Only a change is reported. A repeat of the current source raises nothing,
                    // and neither does a first report equal to the field's default value.
                    var source = (SourceType)((List<object>)packet.Data)[0];
                    if (source != _currentSource)
                    {
                        _currentSource = source;
                        NotifyOnSourceChange(source);
                    }
                    break;

                case "/ls/play-state":
                    NotifyOnPlayStatus((PlayStatus)((List<object>)packet.Data)[0]);
                    break;

                case "/ls/metadata":
                    var artist = ((List<object>)packet.Data)[0].ToString();
                    var album = ((List<object>)packet.Data)[1].ToString();
                    var title = ((List<object>)packet.Data)[2].ToString();
                    // Unlike the three text fields, which accept any type through ToString, the
                    // duration must arrive as an OSC int.
                    var duration = (int)((List<object>)packet.Data)[3];
                    NotifyOnMetadata(artist, album, title, duration);
                    break;

                case "/ls/repeat-shuffle-state":
                    NotifyOnRepeatShuffleState((RepeatState)((List<object>)packet.Data)[0], (ShuffleState)((List<object>)packet.Data)[1]);
                    break;

                case "/ls/volume":
                    NotifyOnVolumeChange((int)((List<object>)packet.Data)[0]);
                    break;

                case "/ls/brightness":
                    var brightness = (int)((List<object>)packet.Data)[0];
                    NotifyOnBrightnessChange(brightness);
                    break;

                case "/ls/current-time":
                    // Converts milliseconds to seconds, so 1500 becomes 1.5.
                    var milliTime = (int)((List<object>)packet.Data)[0];
                    NotifyOnTimeUpdate(milliTime / 1000.0f);
                    break;

                case "/ls/request-reboot":
                    NotifyOnReboot();
                    break;

                case "/ls/request-shutdown":
                    NotifyOnShutdown();
                    break;

                case "/ls/firmware-info":
                    // The single argument is JSON text that JsonUtility parses into FirmwareInfo.
                    NotifyOnFirmwareInfo(UnityEngine.JsonUtility.FromJson<FirmwareInfo>(((List<object>)packet.Data)[0].ToString()));
                    break;

                case "/ls/device-id":
                    // Colons are stripped, so "AA:BB:CC" is reported as "AABBCC".
                    NotifyOnDeviceID(((List<object>)packet.Data)[0].ToString().Replace(":", ""));
                    break;

                case "/ls/client-info":
                    // The single argument is comma-separated: "id,app" yields ("id", "app"), "id"
                    // alone yields ("id", ""), and any fields after the second are dropped.
                    var dataList = ((List<object>)packet.Data)[0].ToString().Split(',');
                    NotifyOnClientInfo(dataList[0], dataList.Length < 2 ? "" : dataList[1]);
                    break;

                case "/ls/country":
                    NotifyOnCountryCode(((List<object>)packet.Data)[0].ToString());
                    break;

                case "/ls/upgrade-progress":
                    var progressMessage = ((List<object>)packet.Data)[0].ToString();
                    // An unrecognised progress word leaves this UpgradeInfo as constructed, and it
                    // is still reported below.
                    var upgradeInfo = new UpgradeInfo();
                    switch (progressMessage)
                    {
                        case "start":
                            upgradeInfo.state = UpgradeState.StartUpdating;
                            break;
                        case "total-progress":
                            upgradeInfo.state = UpgradeState.UpdateProgress;
                            upgradeInfo.progress = (int)((List<object>)packet.Data)[1];
                            break;
                        case "host-image-progress":
                            upgradeInfo.state = UpgradeState.UpdateProgress;
                            var currentValue = (int)((List<object>)packet.Data)[1];
                            var maxValue = (int)((List<object>)packet.Data)[2];
                            // Maps the host image phase onto the 90 to 100 range; for example,
                            // current 3 of max 6 gives 90 + round(0.5 * 10) = 95.
                            upgradeInfo.progress = 90 + UnityEngine.Mathf.RoundToInt(((float)currentValue / maxValue) * 10f);
                            break;
                        case "error":
                            upgradeInfo.state = UpgradeState.Error;
                            break;
                    }
                    NotifyOnUpgradeInfo(upgradeInfo);
                    break;

                case "/ls/cast-ota-update":
                    // Types 1, 2 and 4 map to upgrade states, while 3 and any other value raise
                    // nothing.
                    var messageType = (int)((List<object>)packet.Data)[0];
                    switch (messageType)
                    {
                        case 1:
                            NotifyOnUpgradeInfo(new UpgradeInfo { state = UpgradeState.StartDownloading });
                            break;
                        case 2:
                            NotifyOnUpgradeInfo(new UpgradeInfo { state = UpgradeState.Complete });
                            break;
                        case 4:
                            NotifyOnUpgradeInfo(new UpgradeInfo { state = UpgradeState.RebootRequired });
                            break;
                        case 3:
                            break;
                    }
                    break;

                case "/ls/error":
                    NotifyOnError((int)((List<object>)packet.Data)[0]);
                    break;

                case "/ls/raw-luci":
                    // A raw LUCI message carries a numeric id and a payload; the payload must be a
                    // string, or the cast throws.
                    ProcessLUCIMessage((int)((List<object>)packet.Data)[0], (string)((List<object>)packet.Data)[1]);
                    break;
            }
        }

        /// <summary>
        /// Turns raw LUCI messages into upgrade and error events; ids other than 223 and 224 are
        /// ignored.
        /// </summary>
        void ProcessLUCIMessage(int messageId, string data)
        {
            int progress;

            switch (messageId)
            {
                case 223:
                    switch (data)
                    {
                        case "NO_UPDATE":
                            NotifyOnUpgradeInfo(new UpgradeInfo { state = UpgradeState.NoUpdate });
                            break;
                        case "UPDATE_STARTED":
                            NotifyOnUpgradeInfo(new UpgradeInfo { state = UpgradeState.StartDownloading });
                            break;
                        case "UPDATE_IMAGE_AVAILABLE":
                            NotifyOnUpgradeInfo(new UpgradeInfo { state = UpgradeState.StartUpdating });
                            break;
                        default:
                            // Any other payload that parses as an integer counts as download
                            // progress, so "42" gives 42; non-numeric text is dropped.
                            if (int.TryParse(data, out progress))
                            {
                                NotifyOnUpgradeInfo(new UpgradeInfo { state = UpgradeState.DownloadProgress, progress = progress });
                            }
                            break;
                    }
                    break;
                case 224:
                    int errorCode;
                    // Only codes 1 through 12 are forwarded, so "0", "13" or non-numeric text
                    // raise nothing.
                    if (int.TryParse(data, out errorCode) && errorCode >= 1 && errorCode <= 12)
                    {
                        NotifyOnError(errorCode);
                    }
                    break;
            }
        }

        public override void Ready()
        {
            // Announces readiness to the peer and carries the build number from the config
            // manifest.
            _client.Send(new OSCMessage("/ls/ready", Config.General.Manifest.buildNumber));
            log.Debug("Sent /ls/ready");
        }

        public override void LEDOff()
        {
            _client.Send(new OSCMessage("/ls/led-off"));
            log.Debug("Sent /ls/led-off");
        }

        public override void Reboot()
        {
            _client.Send(new OSCMessage("/ls/reboot-ok"));
            log.Debug("Sent /ls/reboot-ok");
        }

        public override void Shutdown()
        {
            _client.Send(new OSCMessage("/ls/shutdown-ok"));
            log.Debug("Sent /ls/shutdown-ok");
        }

        public override void GetFirmwareInfo()
        {
            _client.Send(new OSCMessage("/ls/firmware-info"));
            log.Debug("Sent /ls/firmware-info");
        }

        private void DumpMessage(OSCPacket packet)
        {
            // Builds a tag string from the lowercased first letter of each argument's type name,
            // so arguments 7 and "x" (Int32, String) give "is". This tag string and the quoted
            // argument list both treat Data as a List<object>.
            string typeTags = new string(((List<object>)packet.Data).Select(o => o.GetType().ToString().Split('.').Last()[0]).ToArray()).ToLower();
            string args = string.Join(" ", ((List<object>)packet.Data).Select(o => string.Format("\"{0}\"", o)).ToArray());
            log.DebugFormat("Received from {0} {1} {2} {3}", packet.From, packet.Address, typeTags, args);
        }
    }
}
