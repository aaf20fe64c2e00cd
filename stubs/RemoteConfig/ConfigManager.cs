// Stand-in for Unity Remote Config: there is no config server, so a fetch completes at once with the defaults.
namespace Unity.RemoteConfig
{
    public enum ConfigOrigin { Default }

    public class RuntimeConfig
    {
        public ConfigOrigin origin { get; internal set; } = ConfigOrigin.Default;

        public bool GetBool(string key, bool defaultValue = false) => defaultValue;
    }

    public static class ConfigManager
    {
        public static string environmentID { get; private set; }
        public static RuntimeConfig appConfig { get; } = new RuntimeConfig();

        public static void SetEnvironmentID(string environmentID) => ConfigManager.environmentID = environmentID;

        public static void FetchConfigs<TUser, TApp>(TUser userAttributes, TApp appAttributes) => appConfig.origin = ConfigOrigin.Default;
    }
}
