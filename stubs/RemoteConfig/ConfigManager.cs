// Stand-in for Unity Remote Config: there is no config service; a fetch completes at once with what the title's server holds
// (ServerConfig, empty unless the host puts settings on it), and keys it lacks give the defaults.
using System.Collections.Generic;

namespace Unity.RemoteConfig
{
    public enum ConfigOrigin { Default, Remote }

    public class RuntimeConfig
    {
        internal Dictionary<string, bool> values = new Dictionary<string, bool>();

        public ConfigOrigin origin { get; internal set; } = ConfigOrigin.Default;

        public bool GetBool(string key, bool defaultValue = false) => values.TryGetValue(key, out bool value) ? value : defaultValue;
    }

    public static class ConfigManager
    {
        public static readonly Dictionary<string, bool> ServerConfig = new Dictionary<string, bool>();

        public static string environmentID { get; private set; }
        public static RuntimeConfig appConfig { get; } = new RuntimeConfig();

        public static void SetEnvironmentID(string environmentID) => ConfigManager.environmentID = environmentID;

        public static void FetchConfigs<TUser, TApp>(TUser userAttributes, TApp appAttributes)
        {
            appConfig.values = new Dictionary<string, bool>(ServerConfig);
            appConfig.origin = ServerConfig.Count > 0 ? ConfigOrigin.Remote : ConfigOrigin.Default;
        }
    }
}
