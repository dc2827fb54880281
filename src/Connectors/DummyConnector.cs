/*
 * Simulates a playing device so the app can run without hardware. Once Ready is called, a
 * coroutine reports a fixed identity, network and upgrade state. Three seconds later it reports a
 * playing track, followed by a playback clock that ticks forever.
 */
using System.Collections;
using UnityEngine;
using LyricSpeaker.Syro;

namespace LyricSpeaker.Connectors
{
    public class DummyConnector : BaseConnector
    {
        public override void Ready()
        {
            StartCoroutine(_SendDummyEvents());
        }

        private IEnumerator _SendDummyEvents()
        {
            yield return new WaitForSeconds(0.5f);

            NotifyOnFirmwareInfo(new FirmwareInfo { ls_ver = "1000", proxy_ver = "999"});
            NotifyOnDeviceID("000000000000");
            NotifyOnNetworkStatus(new Net.NetworkStatus("1#1,1#2,0#3,0#4,0", "iTunes"));
            NotifyOnUpgradeInfo(new UpgradeInfo { state = UpgradeState.NoUpdate });

            yield return new WaitForSeconds(3f);

            NotifyOnSourceChange(SourceType.Spotify);
            NotifyOnPlayStatus(PlayStatus.Playing);
            NotifyOnMetadata("Ed Sheeran", "÷ (Deluxe)", "Shape of You", 233000);
            NotifyOnRepeatShuffleState(RepeatState.RepeatOne, ShuffleState.ShuffleOn);
            var time = 20.0f;
            // The loop has no exit and runs until the coroutine is stopped. The first tick reports
            // 21 seconds because time is incremented before each send.
            while (true)
            {
                yield return new WaitForSeconds(1f);
                time += 1f;
                NotifyOnTimeUpdate(time);
            }
        }

        public override void GetFirmwareInfo()
        {
        }
    }
}
