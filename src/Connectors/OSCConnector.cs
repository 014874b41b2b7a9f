/*
 * Connects to the device over OSC. Init opens a receiving server and a sending client; the server
 * callback queues incoming messages, and Update drains the queue each frame, logging each message
 * and turning it into the base class's events. Bundles are flattened, so each message inside one
 * is queued and handled on its own. Commands go out as OSC messages to the configured host and
 * port. The component disables itself in Awake and Init turns it back on, so Init must run before
 * Update or any command method touches the queue or the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using UnityEngine;

using log4net;
using UnityOSC;

using LyricSpeaker.Net;

namespace LyricSpeaker.Connectors
{
    public class OSCConnector : BaseConnector
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(OSCConnector));

        /// <summary>
        /// Pairs each queued message with its local arrival time, taken when the callback queues it
        /// rather than when Update handles it.
        /// </summary>
        protected struct ReceivedMessage
        {
            public DateTime time;
            public OSCPacket packet;
        }

        private OSCServer _server;
        protected OSCClient _client;
        private List<ReceivedMessage> _messageQueue;
        /// <summary>
        /// Holds the last source raised through OnSourceChange. It starts at the enum's default
        /// value, so a /ls/current-source message equal to that value raises nothing.
        /// </summary>
        private SourceType _currentSource;

        /// <summary>
        /// By default it receives on port 1556 and sends to port 1557 on the loopback address. The
        /// queue is created before the callback is subscribed, so an incoming packet never finds it
        /// null. sendToHost must be a literal IP address: IPAddress.Parse does not resolve host
        /// names and throws on them.
        /// </summary>
        public void Init(int receiveFromPort = 1556, int sendToPort = 1557, string sendToHost = "127.0.0.1")
        {
            log.InfoFormat("Server started with port {0}", receiveFromPort);

            _messageQueue = new List<ReceivedMessage>();

            _server = new OSCServer(receiveFromPort);
            _server.PacketReceivedEvent += OnPacketReceived;

            _client = new OSCClient(IPAddress.Parse(sendToHost), sendToPort);

            // Turning the component on lets Update start draining, now that the queue exists.
            enabled = true;
        }

        /// <summary>
        /// Runs from the server's receive path. The lock shared with Update keeps these additions
        /// from interleaving with Update's removals.
        /// </summary>
        void OnPacketReceived(OSCServer server, OSCPacket packet)
        {
            lock (_messageQueue)
            {
                if (packet.IsBundle())
                {
                    // Each message of a bundle becomes its own queue entry, so ProcessMessage only
                    // ever sees single messages.
                    foreach (OSCMessage message in packet.Data)
                    {
                        _messageQueue.Add(new ReceivedMessage()
                        {
                            time = DateTime.Now,
                            packet = message
                        });
                    }
                }
                else
                {
                    _messageQueue.Add(new ReceivedMessage()
                    { 
                        time = DateTime.Now,
                        packet = packet
                    });
                }
            }
        }

        void Awake()
        {
            // Without this, Update would run before Init and lock on a null queue, which throws.
            this.enabled = false;
        }

        void Update()
        {
            // Messages are handled oldest first. The lock is held while every handler runs, so the
            // server's callback waits until subscribers finish.
            lock (_messageQueue)
            {
                while (_messageQueue.Count > 0)
                {
                    var m = _messageQueue[0];
                    _messageQueue.RemoveAt(0);

                    DumpMessage(m.packet);

                    ProcessMessage(m);
                }
            }
        }

        void OnApplicationQuit()
        {
            _server.Close();
        }       

        /// <summary>
        /// Dispatches by OSC address and ignores unknown addresses. The (int) casts unbox, so an
        /// argument that is not a boxed 32-bit integer throws InvalidCastException, and a missing
        /// argument throws on the index.
        /// </summary>
        protected virtual void ProcessMessage(ReceivedMessage message)
        {
            var msg = message.packet;

            switch (msg.Address)
            {
                case "/ls/network-status":
                    var status = new NetworkStatus(msg.Data[0].ToString(), msg.Data[1].ToString());
                    NotifyOnNetworkStatus(status);
                    break;
                case "/ls/network-config-status":
                    NotifyOnNetworkConfigStatus((NetworkConfigStatus)((int)msg.Data[0]));
                    break;
                case "/ls/current-source":
                    var source = (SourceType)((int)msg.Data[0]);
                    if (_currentSource != source)
                    {
                        _currentSource = source;
                        NotifyOnSourceChange(source);
                    }
                    break;
                case "/ls/play-state":
                    NotifyOnPlayStatus((PlayStatus)((int)msg.Data[0]));
                    break;
                case "/ls/metadata":
                    string artist = msg.Data[0].ToString(), album = msg.Data[1].ToString(), title = msg.Data[2].ToString();
                    var duration = (int)msg.Data[3];
                    NotifyOnMetadata(artist, album, title, duration);
                    break;
                case "/ls/repeat-shuffle-state":
                    NotifyOnRepeatShuffleState((RepeatState)((int)msg.Data[0]), (ShuffleState)((int)msg.Data[1]));
                    break;
                case "/ls/volume":
                    NotifyOnVolumeChange((int)msg.Data[0]);
                    break;
                case "/ls/brightness":
                    var brightness = (int)msg.Data[0];
                    NotifyOnBrightnessChange(brightness);
                    break;
                case "/ls/current-time":
                    // Converts milliseconds to seconds: 233000 gives 233.0.
                    var ms = (int)msg.Data[0];
                    NotifyOnTimeUpdate(ms / 1000f);
                    break;
                case "/ls/request-reboot":
                    NotifyOnReboot();
                    break;
                case "/ls/request-shutdown":
                    NotifyOnShutdown();
                    break;
                case "/ls/firmware-info":
                    NotifyOnFirmwareInfo(JsonUtility.FromJson<FirmwareInfo>(msg.Data[0].ToString()));
                    break;
                case "/ls/device-id":
                    NotifyOnDeviceID(msg.Data[0].ToString().Replace(":", string.Empty));  // 12:34:56:78:90:ab => 1234567890ab
                    break;
                case "/ls/client-info":
                    // Only the first two comma-separated fields are used: "id,app" gives ("id",
                    // "app"), "id" gives ("id", ""), and "a,b,c" drops "c".
                    var items = msg.Data[0].ToString().Split(new char[] { ',' });
                    NotifyOnClientInfo(items[0], items.Length >= 2 ? items[1] : string.Empty);
                    break;
                case "/ls/country":
                    NotifyOnCountryCode(msg.Data[0].ToString());
                    break;
                case "/ls/upgrade-progress":
                    string step = msg.Data[0].ToString();
                    var upgradeInfo = new UpgradeInfo();
                    // An unrecognised step still raises an event, carrying whatever state and
                    // progress the UpgradeInfo constructor leaves.
                    switch (step)
                    {
                        case "start":
                            upgradeInfo.state = UpgradeState.StartUpdating;
                            break;
                        case "total-progress":
                            upgradeInfo.state = UpgradeState.UpdateProgress;
                            upgradeInfo.progress = (int)msg.Data[1];
                            break;
                        case "host-image-progress":
                            upgradeInfo.state = UpgradeState.UpdateProgress;
                            var value = (int)msg.Data[1];
                            var total = (int)msg.Data[2];
                            // Maps host-image progress onto 90 to 100. For example, value 5 of
                            // total 10 gives 90 + round(0.5 × 10) = 95. The float cast avoids
                            // integer division, which would give 0 whenever value is below total.
                            upgradeInfo.progress = 90 + Mathf.RoundToInt((float)value / total * 10f);
                            break;
                        case "error":
                            upgradeInfo.state = UpgradeState.Error;
                            break;
                    }
                    NotifyOnUpgradeInfo(upgradeInfo);
                    break;
                case "/ls/cast-ota-update":
                    int code = (int)msg.Data[0];
                    // Only codes 1, 2 and 4 raise an event; any other code is dropped.
                    switch (code)
                    {
                        case 1:
                            var upgradeInfo1 = new UpgradeInfo();
                            upgradeInfo1.state = UpgradeState.StartDownloading;
                            NotifyOnUpgradeInfo(upgradeInfo1);
                            break;
                        case 2:
                            var upgradeInfo2 = new UpgradeInfo();
                            upgradeInfo2.state = UpgradeState.Complete;
                            NotifyOnUpgradeInfo(upgradeInfo2);
                            break;
                        case 4:
                            var upgradeInfo4 = new UpgradeInfo();
                            upgradeInfo4.state = UpgradeState.RebootRequired;
                            NotifyOnUpgradeInfo(upgradeInfo4);
                            break;
                    }
                    break;
                case "/ls/error":
                    NotifyOnError((int)msg.Data[0]);
                    break;
                case "/ls/raw-luci":
                    ProcessLUCIMessage((int)msg.Data[0], (string)msg.Data[1]);
                    break;
            }
        }

        /// <summary>
        /// Decodes a raw LUCI payload by message id. Any other id, and any payload that matches no
        /// case, raises nothing.
        /// </summary>
        void ProcessLUCIMessage(int messageId, string data)
        {
            int intResult;

            switch (messageId)
            {
                case 0xDF:
                    switch (data)
                    {
                        case "NO_UPDATE":
                            var upgradeInfo1 = new UpgradeInfo();
                            upgradeInfo1.state = UpgradeState.NoUpdate;
                            NotifyOnUpgradeInfo(upgradeInfo1);
                            break;
                        case "UPDATE_STARTED":
                            var upgradeInfo2 = new UpgradeInfo();
                            upgradeInfo2.state = UpgradeState.StartDownloading;
                            NotifyOnUpgradeInfo(upgradeInfo2);
                            break;
                        case "UPDATE_IMAGE_AVAILABLE":
                            var upgradeInfo3 = new UpgradeInfo();
                            upgradeInfo3.state = UpgradeState.StartUpdating;
                            NotifyOnUpgradeInfo(upgradeInfo3);
                            break;
                        default:
                            // Any other payload that parses as an integer is taken as download
                            // progress: "42" gives DownloadProgress with progress 42.
                            if (int.TryParse(data, out intResult))
                            {
                                var upgradeInfo4 = new UpgradeInfo();
                                upgradeInfo4.state = UpgradeState.DownloadProgress;
                                upgradeInfo4.progress = intResult;
                                NotifyOnUpgradeInfo(upgradeInfo4);
                            }
                            break;
                    }
                    break;
                case 0xE0:
                    if (int.TryParse(data, out intResult))
                    {
                        // Only codes 1 to 12 reach OnError; out-of-range or non-numeric payloads
                        // are dropped.
                        if (1 <= intResult && intResult <= 12)
                        {
                            NotifyOnError(intResult);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Sends the build number from configuration along with the ready message. _client stays
        /// null until Init runs, so every send here needs Init first.
        /// </summary>
        public override void Ready()
        {
            _client.Send(new OSCMessage("/ls/ready", LyricSpeaker.Core.Config.General.Manifest.buildNumber));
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

        void DumpMessage(OSCPacket packet)
        {
            // Builds a type signature from the lowercased first letter of each argument's type
            // name: an Int32 followed by a String gives "is".
            var dataTypes = new string(packet.Data.Select(o => { return o.GetType().ToString().Split(new char[] { '.' }).Last()[0]; }).ToArray()).ToLower();
            // Quotes each argument and joins them with spaces, for the debug log.
            var args = string.Join(" ", packet.Data.Select(o => { return string.Format("\"{0}\"", o); }).ToArray());
            log.DebugFormat("Received from {0} {1} {2} {3}", packet.From, packet.Address, dataTypes, args);
        }
    }
}
