using Microsoft.Azure.Cosmos.Table;

namespace InstanceController.WADPerformanceCountersDAL
{
    /// <summary>
    /// One counter reading as Windows Azure Diagnostics writes it: PartitionKey is "0" followed by
    /// the UTC ticks.
    /// </summary>
    public class WADPerformanceCountersDataModel : TableEntity
    {
        public long EventTickCount { get; set; }
        public string DeploymentId { get; set; }
        public string Role { get; set; }
        public string RoleInstance { get; set; }
        public string CounterName { get; set; }
        public double CounterValue { get; set; }
    }
}
