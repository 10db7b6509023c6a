// Stand-in for Microsoft.WindowsAzure.ServiceRuntime.RoleEnvironmentConfigurationSettingChange of the
// Windows Azure SDK, which can't be had here.
namespace Microsoft.WindowsAzure.ServiceRuntime
{
    /// <summary>
    /// The value of one setting of the service configuration changed.
    /// </summary>
    public class RoleEnvironmentConfigurationSettingChange : RoleEnvironmentChange
    {
        public RoleEnvironmentConfigurationSettingChange(string configurationSettingName)
        {
            ConfigurationSettingName = configurationSettingName;
        }

        public string ConfigurationSettingName { get; private set; }
    }
}
