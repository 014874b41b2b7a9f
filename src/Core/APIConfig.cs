using YamlDotNet.Serialization;
using LyricSpeaker.Net;
using UnityEngine;

namespace LyricSpeaker.Core
{
    /// <summary>
    /// API settings read from the api section; only EndpointURL has a default.
    /// </summary>
    public class APIConfig
    {
        // Use the member variable name as Yaml key.
        // If field naming style mismatched ( e.g. EndpointURL / endpoint_url ),
        // specify the alias for YamlDotNet serializer.
        [YamlMember( Alias="endpoint_url" )]
        public string EndpointURL { get; set; }
        [YamlMember( Alias="td_endpoint_url" )]
        public string TDEndpointURL { get; set; }
        [YamlMember( Alias="td_write_key" )]
        public string TDWriteKey { get; set; }
        [YamlMember( Alias="ga_tracking_code" )]
        public string GATrackingCode { get; set; }
        public string Token { get; set; }
        public string ExternalIPAddress { get; set; }

        public APIConfig()
        {
            EndpointURL = "127.0.0.1";
        }
    }
}
