/*
 * Drives the connector events from iTunesHelper instead of a network peer. Status changes from the
 * helper become source, play status and metadata events, and Update polls the player position each
 * frame once Ready has run. Shift key combinations stand in for reboot and shutdown requests.
 * Ready and GetFirmwareInfo answer after short delays with fixed identity, network and firmware
 * values. The status subscription is added in Start, and it is removed on application quit, where
 * the helper is also cleaned up.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Diagnostics;
using LyricSpeaker.Syro;
using log4net;

namespace LyricSpeaker.Connectors
{
    public class iTunesConnector : BaseConnector
    {
        private static readonly log4net.ILog log = LogManager.GetLogger(typeof(iTunesConnector));

        bool _isConnected = false;
        float _previousTime;
        float _previousSendTime;

        private void Start()
        {
            iTunesHelper.Init();
            // Removing the handler before adding it ensures this instance is never subscribed
            // twice.
            iTunesHelper.OnStatusChanged -= OnStatusChanged;
            iTunesHelper.OnStatusChanged += OnStatusChanged;
        }

        private void OnStatusChanged(string status)
        {
            log.Debug("OnStatusChanged: " + status);
            // Any status other than Playing or Paused is ignored.
            switch (status)
            {
                case "Playing":
                    NotifyOnSourceChange(SourceType.AirPlay);
                    NotifyOnPlayStatus(PlayStatus.Playing);
                    // Forgets the previous track's position, so position comparisons start over
                    // for the new track.
                    _previousTime = 0;
                    // Converts the duration from seconds to milliseconds, so 233.5 becomes 233500.
                    NotifyOnMetadata(iTunesHelper.CurrentArtist, iTunesHelper.CurrentAlbum, iTunesHelper.CurrentTitle, (int)(iTunesHelper.Duration * 1000f));
                    break;
                case "Paused":
                    NotifyOnPlayStatus(PlayStatus.Paused);
                    break;
            }
        }

        void Update()
        {
            if (_isConnected)
            {
                var time = iTunesHelper.PlayerPosition;
                var unscaledTime = Time.unscaledTime;
                // Sends whenever the position changes, and otherwise at least once a second, so
                // listeners still receive the clock while it stands still.
                if (!time.Equals(_previousTime) || unscaledTime - _previousSendTime > 1f)
                {
                    _previousTime = time;
                    _previousSendTime = unscaledTime;
                    NotifyOnTimeUpdate(time);
                }
            }

            // Shift+S takes priority over Shift+R, and the event repeats on every frame while the
            // keys are held.
            if (Input.GetKey(KeyCode.LeftShift))
            {
                if (Input.GetKey(KeyCode.S)) { NotifyOnShutdown(); }
                else if (Input.GetKey(KeyCode.R)) { NotifyOnReboot(); }
            }
        }

        public override void Ready()
        {
            StartCoroutine(_Ready());
        }

        private IEnumerator _Ready()
        {
            yield return new WaitForSeconds(3f);
            // Position polling in Update starts only from this point, three seconds after Ready.
            _isConnected = true;
            NotifyOnDeviceID("D8F710C01572");
            NotifyOnUpgradeInfo(new UpgradeInfo { state = UpgradeState.NoUpdate });
            NotifyOnNetworkStatus(new Net.NetworkStatus("1#1,1#2,0#3,0#4,0", "iTunes"));
        }

        public override void LEDOff()
        {
            UnityEngine.Debug.Log("LED OFF!");
        }

        public override void Reboot()
        {
            UnityEngine.Debug.Log("REBOOT!");
        }

        public override void Shutdown()
        {
            UnityEngine.Debug.Log("SHUTDOWN!");
        }

        public override void GetFirmwareInfo()
        {
            StartCoroutine(_GetFirmwareInfo());
        }

        private IEnumerator _GetFirmwareInfo()
        {
            yield return new WaitForSeconds(1f);
            // Fixed JSON text, parsed the same way OSCConnector parses /ls/firmware-info.
            var json = @"{
                ""ls_ver"": ""iTunes"",
                ""proxy_ver"": ""9999"",
                ""rssi"": ""-100""
                }";
            NotifyOnFirmwareInfo(JsonUtility.FromJson<FirmwareInfo>(json));
        }

        private void OnApplicationQuit()
        {
            iTunesHelper.OnStatusChanged -= OnStatusChanged;
            iTunesHelper.Cleanup();
        }
    }
}
