/*
 * Maps one configuration row of the table through its public read-write properties, which the
 * table client fills by name when ConfigurationDataMethods.ReadRow retrieves the row by its keys.
 */
using Microsoft.Azure.Cosmos.Table;

namespace InstanceController.ConfigurationDAL
{
    /// <summary>
    /// The configuration row of one controlled role: PartitionKey is the subscription id.
    /// </summary>
    public class ConfigurationDataModel : TableEntity
    {
        /// <summary>
        /// TableOperation.Retrieve&lt;ConfigurationDataModel&gt; needs this parameterless
        /// constructor to create the entity before filling it.
        /// </summary>
        public ConfigurationDataModel()
        {
        }

        /// <summary>
        /// Sets both keys, which are the ones a Retrieve of this row must match.
        /// </summary>
        public ConfigurationDataModel(string partitionKey, string rowKey)
            : base(partitionKey, rowKey)
        {
        }

        public string SubscriptionID { get; set; }
        public string HostServiceName { get; set; }
        public string RoleName { get; set; }
        public string DeploymentID { get; set; }
        public string Slot { get; set; }
        public string CertificateThumbPrint { get; set; }
        public bool IsActive { get; set; }
        public bool ManualMode { get; set; }
        public int ManualInstances { get; set; }
        public int MaxInstances { get; set; }
        public int MinInstances { get; set; }
        public int IncrementStepValue { get; set; }
        public int DecrementStepValue { get; set; }
        public int MainLoopSleepTime { get; set; }
    }
}
