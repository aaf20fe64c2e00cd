using Unity.RemoteConfig;


public partial class RemoteConfigController
{
    /// <summary>
    /// Add here the env id from the remote config environment used
    /// </summary>
    const string ProductionID = "YOUR_PRODUCTION_ENVIRONMENT_ID";
    const string DevelopmentID = "YOUR_DEVELOPMENT_ENVIRONMENT_ID";
    
    /// <summary>
    /// Initialize the environment and fetch all configurations
    /// </summary>
    public void Init()
    {
        // Always fetches from the production environment, with empty user and app attributes.
        ConfigManager.SetEnvironmentID(ProductionID);
        ConfigManager.FetchConfigs(new userAttributes(), new appAttributes());
    }
}
