using Microsoft.Azure.Cosmos.Table;

namespace InstanceController.ConfigurationDAL
{
    public static class ConfigurationDataMethods
    {
        /// <summary>
        /// The configuration row, or null when it is missing.
        /// </summary>
        public static ConfigurationDataModel ReadRow(string partitionKey, string rowKey)
        {
            TableResult result = AzureTableInitialization.Table.Execute(TableOperation.Retrieve<ConfigurationDataModel>(partitionKey, rowKey));
            return (ConfigurationDataModel)result.Result;
        }
    }
}
