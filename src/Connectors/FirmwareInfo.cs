using System;

namespace LyricSpeaker.Connectors
{
    /// <summary>
    /// Firmware versions reported by the device, parsed from its JSON with JsonUtility.
    /// </summary>
    [Serializable]
    public class FirmwareInfo
    {
        public string ls_ver;
        public string proxy_ver;
        public string rssi;
    }
}
