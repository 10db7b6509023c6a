using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Azure.Cosmos.Table;

namespace InstanceController.RolesPerfMonDAL
{
    public static class CounterSettingsDataMethods
    {
        /// <summary>
        /// The counter settings row, or null when it is missing, the subscription is unknown or
        /// the read fails.
        /// </summary>
        public static CounterSettingsDataModel Read(string subscriptionId, string rowKey)
        {
            if (subscriptionId == null)
                return null;
            try
            {
                TableResult result = AzureTableInitialization.Table.Execute(TableOperation.Retrieve<CounterSettingsDataModel>(subscriptionId, rowKey));
                return (CounterSettingsDataModel)result.Result;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Unable to read counter settings {0}: {1}", rowKey, e.Message));
                return null;
            }
        }

        /// <summary>
        /// All counter settings rows of the subscription.
        /// </summary>
        public static IEnumerable<CounterSettingsDataModel> ReadCounterSettingsDataModelRows(string subscriptionId)
        {
            var query = new TableQuery<CounterSettingsDataModel>().Where(
                TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, subscriptionId));
            return AzureTableInitialization.Table.ExecuteQuery(query);
        }
    }
}
