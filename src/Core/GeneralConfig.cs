/*
 * Holds the general settings section. The constructor sets defaults, loads the build manifest, and
 * reads the screen name and heartbeat timeout from the command line. UserAgent combines these
 * values with the platform and version strings into one identifying string.
 */
using System;
using System.IO;
using log4net.Core;
using LyricSpeaker.Net;
using UnityEngine;
using YamlDotNet.Serialization;

namespace LyricSpeaker.Core
{
    /// <summary>
    /// A section property left out of the YAML keeps the value set in this constructor.
    /// </summary>
    public class GeneralConfig
    {
        // Use the member variable name as Yaml key.
        // If field naming style mismatched ( e.g. DeviceID / device_id ),
        // specify the alias for YamlDotNet serializer.
        public Level LogLevel { get; set; }
        public string Model { get; set; }
        [YamlMember( Alias="device_id" )]
        public string DeviceID { get; set; }
        [YamlMember( Alias="upid" )]
        public string UnityProjectID { get; set; }

        public UnityCloudBuildManifest Manifest { get; set; }

        public string ProxyVersion { get; set; }
        public string LibreVersion { get; set; }
        public string Country { get; set; }

        public string FontDirectoryPath { get; set; }
        public string ScreenName { get; private set; }

        public float HeartbeatTimeout { get; private set; }

        public GeneralConfig()
        {
            LogLevel = Level.Info;
            Model = "Unknown";
            DeviceID = "000000000000";
            Manifest = UnityCloudBuildManifest.Load();

            FontDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "LS-Fonts");
            // rekordbox has sandbox restriction on Mac. Use legacy path for compatibility with rekordbox.
            // cf. http://stackoverflow.com/questions/11069931/application-support-sandbox-violation-in-os-x-10-8
            FontDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Library/Application Support/Pioneer/rekordbox/LS-Fonts");

            ScreenName = GetScreenName();
            HeartbeatTimeout = GetHeartbeatTimeout();
        }

        /// <summary>
        /// Produces productName/buildNumber followed by the parts joined with "; " in parentheses.
        /// The commit id is cut to its first 7 characters, so it must be at least that long.
        /// </summary>
        public string UserAgent
        {
            get
            {
                var parts = new string[] {
                    Manifest.scmBranch + "/" + Manifest.scmCommitId.Substring(0, 7),
                    "Unity/" + Manifest.unityVersion,
                    Application.platform.ToString(),
                    Model,
                    "LS-Proxy/" + ProxyVersion,
                    "LS9/" + LibreVersion + Country
                };
                return string.Format("{0}/{1} ({2})",
                                     Application.productName, Manifest.buildNumber,
                                     string.Join("; ", parts));
            }
        }

        static string GetScreenName()
        {
            var commandLineArgs = Environment.GetCommandLineArgs();
            // The screen name comes from the second argument after the executable path. It falls
            // back to Main when that argument is absent or empty.
            if (commandLineArgs.Length > 2 && !string.IsNullOrEmpty(commandLineArgs[2]))
            {
                return commandLineArgs[2];
            }
            return "Main";
        }

        static float GetHeartbeatTimeout()
        {
            var commandLineArgs = Environment.GetCommandLineArgs();
            float timeout;
            // Takes the third argument after the executable path and enforces a minimum of 5
            // seconds. For example, "2" gives 5, "12" gives 12, and text that does not parse gives
            // 5.
            if (commandLineArgs.Length > 3 && !string.IsNullOrEmpty(commandLineArgs[3]) && 
                float.TryParse(commandLineArgs[3], out timeout))
            {
                return Mathf.Max(timeout, 5f);
            }
            return 5f;
        }
    }
}
