/*
 * Writes and reads rows of the state table through StateMachineDAL.AzureTableInitialization.Table,
 * which parses the connection string held at each access, so that string and the table name must
 * be set before either call. Each action has its own partition, named subscriptionId + "__" +
 * action.
 */
using System.Linq;
using Microsoft.Azure.Cosmos.Table;

namespace InstanceController.StateMachineDAL
{
    public static class StateDataMethods
    {
        /// <summary>
        /// The StateMachinePartitionKey setting.
        /// </summary>
        public static string DefaultPartitionKey { get; private set; }

        public static void SetAzureDataConnectionString(string connectionString)
        {
            AzureTableInitialization.ConnectionString = connectionString;
        }

        public static void SetPartitionKey(string partitionKey)
        {
            DefaultPartitionKey = partitionKey;
        }

        public static void SaveState(StateDataModel row)
        {
            // A plain Insert: a row whose PartitionKey and RowKey already exist makes Execute
            // throw, and nothing here catches it.
            AzureTableInitialization.Table.Execute(TableOperation.Insert(row));
        }

        /// <summary>
        /// The CommandTimeStamp of the newest row of partition subscriptionId + "__" + action, or
        /// "0" when that action has never been logged.
        /// </summary>
        public static string GetLastActionTimeTick(string subscriptionId, string action)
        {
            var query = new TableQuery<StateDataModel>().Where(
                TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, subscriptionId + "__" + action));
            // Reads the whole partition to keep one row; the service returns a partition's rows in
            // RowKey order, so the last row is the newest only while RowKeys sort in time order.
            StateDataModel last = AzureTableInitialization.Table.ExecuteQuery(query).LastOrDefault();
            return last == null ? "0" : last.CommandTimeStamp;
        }
    }
}
