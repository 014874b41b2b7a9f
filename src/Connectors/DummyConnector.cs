/*
 * Simulates a device without hardware. Ready starts a coroutine that raises a fixed series of
 * startup events, then playback events, then time updates once a second forever, all through the
 * base class's Notify methods.
 */
using UnityEngine;
using System.Collections;

namespace LyricSpeaker.Connectors
{
    public class DummyConnector : BaseConnector
    {
        public override void Ready()
        {
            StartCoroutine(_SendDummyEvents());
        }

        IEnumerator _SendDummyEvents()
        {
            // Nothing is raised until half a second after Ready is called.
            yield return new WaitForSeconds(0.5f);

            var info = new FirmwareInfo();
            info.ls_ver = "1000";
            info.proxy_ver = "999";
            NotifyOnFirmwareInfo(info);

            NotifyOnDeviceID("000000000000");

            NotifyOnNetworkStatus(new Net.NetworkStatus("1#1,1#2,0#3,0#4,0", "iTunes"));

            var upgradeInfo = new UpgradeInfo();
            upgradeInfo.state = UpgradeState.NoUpdate;
            NotifyOnUpgradeInfo(upgradeInfo);

            yield return new WaitForSeconds(3f);

            NotifyOnSourceChange(SourceType.Spotify);
            NotifyOnPlayStatus(PlayStatus.Playing);
            NotifyOnMetadata("Ed Sheeran", "÷ (Deluxe)", "Shape of You", 233000);
            NotifyOnRepeatShuffleState(RepeatState.RepeatOne, ShuffleState.ShuffleOn);

            // Time starts at 20 and is raised as 21, 22, 23 and so on. The loop has no exit, so it
            // stops only when the coroutine or its component is stopped.
            var t = 20f;
            while (true)
            {
                yield return new WaitForSeconds(1f);
                t = t + 1f;
                NotifyOnTimeUpdate(t);
            }
        }

        /// <summary>
        /// Does nothing, so a request here raises no firmware event. The coroutine sends the only
        /// firmware event.
        /// </summary>
        public override void GetFirmwareInfo()
        {
            
        }
    }
}
