using YamlDotNet.Serialization;

namespace LyricSpeaker.Core
{
    /// <summary>
    /// Network and cache settings read from the proxy section; constructor values are the defaults.
    /// </summary>
    public class ProxyConfig
    {
        // Use the member variable name as Yaml key.
        // If field naming style mismatched ( e.g. OSCSendHost / osc_send_host ),
        // specify the alias for YamlDotNet serializer.
        [YamlMember( Alias= "osc_receive_port" )]
        public int OSCReceivePort { get; set; }
        [YamlMember( Alias="osc_send_port" )]
        public int OSCSendPort { get; set; }
        [YamlMember( Alias="osc_send_host" )]
        public string OSCSendHost { get; set; }

        [YamlMember( Alias="http" )]
        public string HTTP { get; set; }

        /// <summary>
        /// Given in milliseconds; the default 5000 is 5 seconds.
        /// </summary>
        public uint RequestTimeout { get; set; } // miliseconds
        public bool UseCache { get; set; }
        public uint CacheDays { get; set; }
        public uint CacheSize { get; set; }

        public ProxyConfig()
        {
            OSCReceivePort = 1556;
            OSCSendPort = 1557;
            OSCSendHost = "127.0.0.1";
            HTTP = null;
            RequestTimeout = 5000;

            UseCache = true;
            CacheDays = 30;
            CacheSize = 500;
        }
    }
}
