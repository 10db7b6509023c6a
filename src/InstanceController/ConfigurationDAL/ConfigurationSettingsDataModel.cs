namespace InstanceController.ConfigurationDAL
{
    /// <summary>
    /// The storage settings of the configuration table.
    /// </summary>
    public static class ConfigurationSettingsDataModel
    {
        public static void SetAzureDataConnectionString(string connectionString)
        {
            AzureTableInitialization.ConnectionString = connectionString;
        }
    }
}
