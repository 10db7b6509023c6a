using Microsoft.Azure.Cosmos.Table;

namespace InstanceController.RolesPerfMonDAL
{
    /// <summary>
    /// The settings of one performance counter: PartitionKey is the subscription id, RowKey names
    /// the counter, for example PercentProcessorTime.
    /// </summary>
    public class CounterSettingsDataModel : TableEntity
    {
        /// <summary>
        /// The PerformanceCountersPartitionKey setting.
        /// </summary>
        public static string DefaultPartitionKey { get; private set; }

        public string CounterName { get; set; }
        public int IncThreshold { get; set; }
        public int DecThreshold { get; set; }
        public int PollingInterval { get; set; }
        public int PaddingSeconds { get; set; }
        public int PriorityLevel { get; set; }
        public int FastAttack { get; set; }
        public int ShortInterval { get; set; }
        public int LongInterval { get; set; }
        public int SpinUpDelay { get; set; }

        public static void SetAzureDataConnectionString(string connectionString)
        {
            AzureTableInitialization.ConnectionString = connectionString;
        }

        public static void SetPartitionKey(string partitionKey)
        {
            DefaultPartitionKey = partitionKey;
        }
    }
}
