/*
 * Maps one row of the state table; every column is a string, so times and metric values are stored
 * as text, as CommandTimeStamp, which GetLastActionTimeTick returns unparsed.
 */
using Microsoft.Azure.Cosmos.Table;

namespace InstanceController.StateMachineDAL
{
    /// <summary>
    /// One row of the state table: a log line or a scaling action.
    /// </summary>
    public class StateDataModel : TableEntity
    {
        /// <summary>
        /// TableQuery&lt;StateDataModel&gt; needs this constructor to build each row.
        /// </summary>
        public StateDataModel()
        {
        }

        public StateDataModel(string partitionKey, string rowKey)
            : base(partitionKey, rowKey)
        {
        }

        public string CommandTimeStamp { get; set; }
        public string CounterName { get; set; }
        public string CurrentMetricValue { get; set; }
        public string ProcessName { get; set; }
        public string Tag { get; set; }
        public string Action { get; set; }
        public string ActionResult { get; set; }
        public string DeploymentSlot { get; set; }
        public string RoleName { get; set; }
    }
}
