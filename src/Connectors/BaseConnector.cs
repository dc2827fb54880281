/*
 * Defines the event surface that the connector subclasses share. A Unity component exposes one
 * public event for each kind of device report, and subclasses raise these events through protected
 * NotifyOn helpers. Subclasses also override a small set of virtual commands. Consumers subscribe
 * to the events, and a concrete connector turns its own input (OSC packets, a helper library,
 * timers) into Notify calls. Handlers run synchronously inside those calls, on whichever thread
 * the subclass calls from. The command methods are empty here, so a subclass that does not
 * override one silently ignores that request.
 */
using System;
using LyricSpeaker.Syro;

namespace LyricSpeaker.Connectors
{
    public class BaseConnector : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Events cannot be raised from outside the declaring class, not even by subclasses, which
        /// is why each one has a protected NotifyOn wrapper below.
        /// </summary>
        public event Action<Net.NetworkStatus> OnNetworkStatus;
        public event Action<NetworkConfigStatus> OnNetworkConfigStatus;
        public event Action<SourceType> OnSourceChange;
        public event Action<PlayStatus> OnPlayStatus;
        /// <summary>
        /// Arguments are artist, album, title and duration; iTunesConnector passes the duration in
        /// milliseconds, multiplying its seconds value by 1000.
        /// </summary>
        public event Action<string, string, string, int> OnMetadata;
        public event Action<RepeatState, ShuffleState> OnRepeatShuffleState;
        public event Action<int> OnVolumeChange;
        public event Action<int> OnBrightnessChange;
        /// <summary>
        /// Carries seconds of playback; OSCConnector divides the millisecond value it receives by
        /// 1000 before raising this.
        /// </summary>
        public event Action<float> OnTimeUpdate;
        public event Action OnReboot;
        public event Action OnShutdown;
        public event Action<FirmwareInfo> OnFirmwareInfo;
        public event Action<string> OnDeviceID;
        public event Action<string, string> OnClientInfo;
        public event Action<string> OnCountryCode;
        public event Action<UpgradeInfo> OnUpgradeInfo;
        public event Action<int> OnError;

        /// <summary>
        /// Each helper skips the call when nobody is subscribed, because invoking a null delegate
        /// would throw NullReferenceException.
        /// </summary>
        protected void NotifyOnNetworkStatus(Net.NetworkStatus status)
        {
            if (OnNetworkStatus != null) { OnNetworkStatus(status); }
        }

        protected void NotifyOnNetworkConfigStatus(NetworkConfigStatus status)
        {
            if (OnNetworkConfigStatus != null) { OnNetworkConfigStatus(status); }
        }

        protected void NotifyOnSourceChange(SourceType source)
        {
            if (OnSourceChange != null) { OnSourceChange(source); }
        }

        protected void NotifyOnPlayStatus(PlayStatus status)
        {
            if (OnPlayStatus != null) { OnPlayStatus(status); }
        }

        protected void NotifyOnMetadata(string artist, string album, string title, int duration)
        {
            if (OnMetadata != null) { OnMetadata(artist, album, title, duration); }
        }

        protected void NotifyOnRepeatShuffleState(RepeatState repeat, ShuffleState shuffle)
        {
            if (OnRepeatShuffleState != null) { OnRepeatShuffleState(repeat, shuffle); }
        }

        protected void NotifyOnVolumeChange(int volume)
        {
            if (OnVolumeChange != null) { OnVolumeChange(volume); }
        }

        protected void NotifyOnBrightnessChange(int brightness)
        {
            if (OnBrightnessChange != null) { OnBrightnessChange(brightness); }
        }

        protected void NotifyOnTimeUpdate(float time)
        {
            if (OnTimeUpdate != null) { OnTimeUpdate(time); }
        }

        protected void NotifyOnReboot()
        {
            if (OnReboot != null) { OnReboot(); }
        }

        protected void NotifyOnShutdown()
        {
            if (OnShutdown != null) { OnShutdown(); }
        }

        protected void NotifyOnFirmwareInfo(FirmwareInfo info)
        {
            if (OnFirmwareInfo != null) { OnFirmwareInfo(info); }
        }

        protected void NotifyOnDeviceID(string deviceID)
        {
            if (OnDeviceID != null) { OnDeviceID(deviceID); }
        }

        protected void NotifyOnClientInfo(string clientId, string appName)
        {
            if (OnClientInfo != null) { OnClientInfo(clientId, appName); }
        }

        protected void NotifyOnCountryCode(string county)
        {
            if (OnCountryCode != null) { OnCountryCode(county); }
        }

        protected void NotifyOnUpgradeInfo(UpgradeInfo info)
        {
            if (OnUpgradeInfo != null) { OnUpgradeInfo(info); }
        }

        protected void NotifyOnError(int code)
        {
            if (OnError != null) { OnError(code); }
        }

        /// <summary>
        /// These default command bodies do nothing, so a connector overrides only the commands its
        /// transport can carry out.
        /// </summary>
        public virtual void Ready()
        {
        }

        public virtual void LEDOff()
        {
        }

        public virtual void Reboot()
        {
        }

        public virtual void Shutdown()
        {
        }

        public virtual void GetFirmwareInfo()
        {
        }
    }
}
