/*
 * Holds the worker's storage, subscription and instance-limit settings as plain properties that
 * XmlSerializer can read or write under an "applicationSettings" root element. SetValue assigns
 * one of them by name, and WorkerRole calls it to apply setting values as it reads them.
 */
using System;
using System.Xml.Serialization;

namespace InstanceControllerWorker
{
    /// <summary>
    /// With XmlSerializer defaults, each public read/write property becomes an element with the
    /// property's own name inside the "applicationSettings" root. Renaming a property therefore
    /// changes the XML it reads and writes.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "applicationSettings")]
    public class ApplicationSettings
    {
        public string AzureDataConnectionString { get; set; }
        public string ConfigurationDALTableName { get; set; }
        public string ConfigurationPartitionKey { get; set; }
        public string ConfigurationRoleRowKey { get; set; }
        public string CounterSettingsTableName { get; set; }
        public string PerformanceCountersConnectionString { get; set; }
        public string PerformanceCountersPartitionKey { get; set; }
        public string StateMachineConnectionString { get; set; }
        public string StateMachineTableName { get; set; }
        public string StateMachinePartitionKey { get; set; }
        public string InstancesConnectionString { get; set; }
        public string InstancesTableName { get; set; }
        public string InstancesPartitionKey { get; set; }
        public string WADiagnosticConnectionString { get; set; }
        public string WADPerformanceCountersDALTableName { get; set; }
        public string ControlledRoleName { get; set; }
        public string SubscriptionID { get; set; }
        public string ThumbPrint { get; set; }
        /// <summary>
        /// MaxInstances and MinInstances are the only non-string settings, and they stay 0 until
        /// something assigns them.
        /// </summary>
        public int MaxInstances { get; set; }
        public int MinInstances { get; set; }
        /// <summary>
        /// Matches the name exactly and case-sensitively against the switch labels. An unknown or
        /// misspelled name matches no case, so the call does nothing and raises no error. String
        /// cases store the value as given, including null.
        /// </summary>
        public void SetValue(string settingName, string value)
        {
            switch (settingName)
            {
                case "AzureDataConnectionString":
                    AzureDataConnectionString = value;
                    break;
                case "ConfigurationDALTableName":
                    ConfigurationDALTableName = value;
                    break;
                case "ConfigurationPartitionKey":
                    ConfigurationPartitionKey = value;
                    break;
                case "ConfigurationRoleRowKey":
                    ConfigurationRoleRowKey = value;
                    break;
                case "CounterSettingsTableName":
                    CounterSettingsTableName = value;
                    break;
                case "ControlledRoleName":
                    ControlledRoleName = value;
                    break;
                case "InstancesConnectionString":
                    InstancesConnectionString = value;
                    break;
                case "InstancesPartitionKey":
                    InstancesPartitionKey = value;
                    break;
                case "InstancesTableName":
                    InstancesTableName = value;
                    break;
                case "PerformanceCountersConnectionString":
                    PerformanceCountersConnectionString = value;
                    break;
                case "PerformanceCountersPartitionKey":
                    PerformanceCountersPartitionKey = value;
                    break;
                case "StateMachineConnectionString":
                    StateMachineConnectionString = value;
                    break;
                case "StateMachinePartitionKey":
                    StateMachinePartitionKey = value;
                    break;
                case "StateMachineTableName":
                    StateMachineTableName = value;
                    break;
                case "SubscriptionID":
                    SubscriptionID = value;
                    break;
                case "ThumbPrint":
                    ThumbPrint = value;
                    break;

                // int.Parse accepts surrounding whitespace, so " 5 " sets 5. Null throws
                // ArgumentNullException, "five" throws FormatException and "3000000000" throws
                // OverflowException, and in each case the property keeps its earlier value.
                case "MaxInstances":
                    MaxInstances = int.Parse(value);
                    break;
                case "MinInstances":
                    MinInstances = int.Parse(value);
                    break;
                case "WADiagnosticConnectionString":
                    WADiagnosticConnectionString = value;
                    break;
                case "WADPerformanceCountersDALTableName":
                    WADPerformanceCountersDALTableName = value;
                    break;
            }

        }

    }
}
