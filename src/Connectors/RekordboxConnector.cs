/*
 * Adapts OSCConnector to a peer that speaks /rb/ addresses. Ready raises a fixed set of local
 * startup events, sends /ls/ready and starts a heartbeat coroutine. ProcessMessage is replaced
 * entirely, so /ls/ addresses are no longer dispatched. Incoming /rb/ messages drive track start
 * and stop, playback time, screen size and time scale events, the frame rate and the tempo. The
 * heartbeat coroutine sends a heartbeat every real-time second and quits the application once
 * incoming heartbeats stop for longer than the configured timeout.
 */
using UnityOSC;
using System;
using System.Collections;
using LyricSpeaker.Audio;
using LyricSpeaker.Core;
using LyricSpeaker.Syro;
using UnityEngine;
using log4net;

namespace LyricSpeaker.Connectors
{
    public class RekordboxConnector : OSCConnector
    {
        private static readonly log4net.ILog log = LogManager.GetLogger(typeof(OSCConnector));

        /// <summary>
        /// Waits in real time, so the heartbeat keeps its one-second pace even when Time.timeScale
        /// is changed or set to zero.
        /// </summary>
        class WaitForSecondsRealtime : CustomYieldInstruction
        {
            private readonly float waitTime;

            public override bool keepWaiting
            {
                get { return Time.realtimeSinceStartup < waitTime; }
            }

            public WaitForSecondsRealtime(float time)
            {
                waitTime = Time.realtimeSinceStartup + time;
            }
        }

        /// <summary>
        /// Unscaled time at which the last /rb/heartbeat was received; the heartbeat check measures
        /// against it.
        /// </summary>
        float _lastHeartbeat;
        /// <summary>
        /// Sequence number sent with each outgoing heartbeat, starting at 0.
        /// </summary>
        int _heartbeatCount;

        public event Action<string, string, float, bool> OnStart;
        public event Action<int, int> OnScreenSizeChange;
        public event Action<float> OnTimeScaleChange;

        /// <summary>
        /// Sent as the first argument of every outgoing heartbeat.
        /// </summary>
        public string ScreenName { get; set; }

        public override void Ready()
        {
            StartCoroutine(_SendStartupEvents());
        }

        private IEnumerator _SendStartupEvents()
        {
            yield return new WaitForSeconds(0.5f);

            NotifyOnFirmwareInfo(new FirmwareInfo { ls_ver = "1000", proxy_ver = "999"});
            NotifyOnDeviceID("000000000000");
            NotifyOnNetworkStatus(new Net.NetworkStatus("1#1,1#2,0#3,0#4,0", "rekordbox"));
            NotifyOnUpgradeInfo(new UpgradeInfo { state = UpgradeState.NoUpdate });

            NotifyOnPlayStatus(PlayStatus.Playing);

            _client.Send(new OSCMessage("/ls/ready", Config.General.Manifest.buildNumber));
            log.Debug("Sent /ls/ready");

            // Reset just before the loop so the first check measures from now; left at its initial
            // 0, it would trip the timeout at once whenever the app has run longer than the
            // timeout.
            _lastHeartbeat = Time.unscaledTime;
            StartCoroutine(_SendAndCheckHeartbeat());
        }

        protected override void ProcessMessage(ReceivedMessage message)
        {
            var packet = message.packet;
            var address = packet.Address;

            switch (address)
            {
                case "/rb/screensize":
                    var width = (int)((System.Collections.Generic.List<object>)packet.Data)[0];
                    var height = (int)((System.Collections.Generic.List<object>)packet.Data)[1];
                    OnScreenSizeChange(width, height);
                    break;
                case "/rb/timescale":
                    // The timescale must arrive as an OSC float.
                    var timescale = (float)((System.Collections.Generic.List<object>)packet.Data)[0];
                    OnTimeScaleChange(timescale);
                    break;
                case "/rb/start":
                    var artist = ((System.Collections.Generic.List<object>)packet.Data)[0].ToString();
                    var title = ((System.Collections.Generic.List<object>)packet.Data)[1].ToString();
                    var duration = (int)((System.Collections.Generic.List<object>)packet.Data)[2];
                    // Stays true when the optional fourth argument is absent or has the wrong
                    // type, since the catch swallows both cases; a nonzero int means true.
                    bool isExternalMix = true;
                    try
                    {
                        // this is optional data type introduced in rev.20200615
                        isExternalMix = ((int)((System.Collections.Generic.List<object>)packet.Data)[3] != 0);
                    }
                    catch (Exception) { }
                    // Converts the duration from milliseconds to seconds, so 233000 becomes 233.
                    OnStart(artist, title, duration / 1000.0f, isExternalMix);
                    break;
                case "/rb/stop":
                    NotifyOnPlayStatus(PlayStatus.Stopped);
                    break;
                case "/rb/current-time":
                    var milliTime = (int)((System.Collections.Generic.List<object>)packet.Data)[0];
                    NotifyOnTimeUpdate(milliTime / 1000.0f);
                    break;
                case "/rb/fps":
                    // Clamps the frame rate to 1..60, so 0 becomes 1 and 120 becomes 60.
                    Application.targetFrameRate = Mathf.Clamp((int)((System.Collections.Generic.List<object>)packet.Data)[0], 1, 60);
                    break;
                case "/rb/bpm":
                    // Writes a static value on MicrophoneInput, so the change is seen by every
                    // reader of that property.
                    MicrophoneInput.BPM = (int)((System.Collections.Generic.List<object>)packet.Data)[0];
                    break;
                case "/rb/heartbeat":
                    _lastHeartbeat = Time.unscaledTime;
                    break;
            }
        }

        /// <summary>
        /// Each round sends ScreenName and a rising count, then waits one real-time second. It
        /// continues only while less than Config.General.HeartbeatTimeout seconds have passed since
        /// the last received heartbeat. For example, with a timeout of 5 and the last heartbeat at
        /// 10 s, a check at 15.2 s ends the loop, logs a warning and quits.
        /// </summary>
        private IEnumerator _SendAndCheckHeartbeat()
        {
            bool heartBeatAvailable = true;
            while (heartBeatAvailable)
            {
                var heartbeat = new OSCMessage("/rb/heartbeat");
                heartbeat.Append(ScreenName);
                heartbeat.Append(_heartbeatCount++);
                _client.Send(heartbeat);

                yield return new WaitForSecondsRealtime(1.0f);

                heartBeatAvailable = Time.unscaledTime - _lastHeartbeat < Config.General.HeartbeatTimeout;
            }
            log.WarnFormat("Did not receive heartbeat from rekordbox within {0} secs. LS-Unity quit now.", Config.General.HeartbeatTimeout);
            Application.Quit();
        }

        /// <summary>
        /// These empty overrides stop the OSCConnector versions from sending /ls/led-off,
        /// /ls/reboot-ok, /ls/shutdown-ok and /ls/firmware-info to this peer.
        /// </summary>
        public override void LEDOff()
        {
        }

        public override void Reboot()
        {
        }

        public override void Shutdown()
        {
        }

        public override void GetFirmwareInfo()
        {
        }
    }
}
