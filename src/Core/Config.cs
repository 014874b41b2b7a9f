/*
 * Reads a YAML file into one static Config instance. Its general, proxy and api sections are then
 * read through the static General, Proxy and API accessors.
 */
using System.IO;
using System.Text;
using LyricSpeaker.Core;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace LyricSpeaker.Core
{
    public class Config
    {
        #region Fields
        static Config _config;
        #endregion

        #region Properties
        public GeneralConfig general { get; set; }
        public ProxyConfig proxy { get; set; }
        public APIConfig api { get; set; }

        /// <summary>
        /// Reads the instance that Load stored, so these accessors throw NullReferenceException if
        /// Load has not run.
        /// </summary>
        public static GeneralConfig General { get { return _config.general; } }
        public static ProxyConfig Proxy { get { return _config.proxy; } }
        public static APIConfig API { get { return _config.api; } }
        #endregion

        #region Constructors
        public Config()
        {
        }
        #endregion

        #region Public Methods
        public static void Load(string path)
        {
            using var reader = new StreamReader(path, Encoding.UTF8);
            // The underscored convention maps property names to snake_case keys, and explicit
            // YamlMember aliases take precedence. The registered converter lets Level values be
            // read from names such as debug.
            var deserializer = new Deserializer(namingConvention: new UnderscoredNamingConvention());
            deserializer.RegisterTypeConverter(new YamlDotNet.Serialization.Converters.LogLevelConverter());
            _config = deserializer.Deserialize<Config>(reader);
        }
        #endregion
    }
}
