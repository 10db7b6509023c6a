using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml.Linq;
using InstanceController.ConfigurationDAL;
using InstanceController.StateMachineDAL;
using InstanceController.WADPerformanceCountersDAL;
using Microsoft.Azure.Cosmos.Table;
using Microsoft.WindowsAzure.ServiceRuntime;

namespace InstanceControllerWorker.Tests
{
    /// <summary>
    /// Starts the worker as the role host does, against Azurite, and reads what it leaves in the
    /// tables and the management folder. A self-signed certificate stays in the CurrentUser/My
    /// store while the tests run, and all trace output is kept in TraceText.
    /// </summary>
    public sealed class RoleFixture : IDisposable
    {
        public const string RoleName = "WebRole";
        public const string Service = "service";
        public const string Processor = "\\Processor(_Total)\\% Processor Time";
        public static readonly StringWriter TraceText = new StringWriter();
        public static string Thumbprint;
        private readonly X509Certificate2 _certificate;

        public RoleFixture()
        {
            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=InstanceControllerWorker tests", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                _certificate = X509CertificateLoader.LoadCertificate(request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)).RawData);
            }
            ChangeStore(store => store.Add(_certificate));
            Thumbprint = _certificate.Thumbprint;
            Trace.Listeners.Add(new TextWriterTraceListener(TraceText));
        }

        public void Dispose()
        {
            ChangeStore(store => store.Remove(_certificate));
        }

        /// <summary>
        /// Loads the shipped service configuration, with partitionKey as the configuration row's
        /// partition and the storage at connectionString, and calls OnStart.
        /// </summary>
        public static string Start(string partitionKey, string connectionString = "UseDevelopmentStorage=true")
        {
            string path = Path.GetFullPath(partitionKey + ".cscfg");
            File.WriteAllText(path, File.ReadAllText("ServiceConfiguration.cscfg")
                .Replace("\"SubscriptionId\"", "\"" + partitionKey + "\"")
                .Replace("UseDevelopmentStorage=true", connectionString));
            RoleEnvironment.Load(path, "InstanceControllerWorker");
            new WorkerRole().OnStart();
            return path;
        }

        /// <summary>
        /// Runs the role on a background thread while check runs. Run catches what a pass throws,
        /// so the thread is interrupted until it has ended.
        /// </summary>
        public static void WhileRunning(Action check)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    new WorkerRole().Run();
                }
                catch (ThreadInterruptedException)
                {
                }
            });
            thread.IsBackground = true;
            thread.Start();
            try
            {
                check();
            }
            finally
            {
                while (thread.IsAlive)
                {
                    thread.Interrupt();
                    thread.Join(200);
                }
            }
        }

        public static bool WaitFor(Func<bool> condition)
        {
            for (var watch = Stopwatch.StartNew(); watch.Elapsed < TimeSpan.FromSeconds(60); Thread.Sleep(200))
            {
                try
                {
                    if (condition())
                        return true;
                }
                catch (Exception)
                {
                    // The worker may be writing what the condition reads.
                }
            }
            return false;
        }

        /// <summary>
        /// An active configuration row for subscriptionId in auto mode, whose deployment id is the
        /// subscription id and whose passes are a second apart.
        /// </summary>
        public static ConfigurationDataModel Row(string subscriptionId)
        {
            return new ConfigurationDataModel(subscriptionId, RoleName)
            {
                SubscriptionID = subscriptionId, HostServiceName = Service, RoleName = RoleName, DeploymentID = subscriptionId,
                Slot = "Production", CertificateThumbPrint = Thumbprint, IsActive = true, MaxInstances = 4, MinInstances = 2,
                IncrementStepValue = 5, DecrementStepValue = 1, MainLoopSleepTime = 1
            };
        }

        public static CloudTable Table(string tableNameSetting)
        {
            return CloudStorageAccount.DevelopmentStorageAccount.CreateCloudTableClient().GetTableReference(ConfigurationManager.AppSettings[tableNameSetting]);
        }

        public static void Put(string tableNameSetting, ITableEntity entity)
        {
            Table(tableNameSetting).Execute(TableOperation.InsertOrReplace(entity));
        }

        /// <summary>
        /// The state rows of the partition, since the given UTC time when one is given.
        /// </summary>
        public static List<StateDataModel> Log(string partitionKey, DateTime since = default(DateTime))
        {
            var query = new TableQuery<StateDataModel>().Where(TableQuery.CombineFilters(
                TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, partitionKey), TableOperators.And,
                TableQuery.GenerateFilterCondition("RowKey", QueryComparisons.GreaterThanOrEqual, since.Ticks.ToString())));
            return Table("StateMachineTableName").ExecuteQuery(query).ToList();
        }

        public static bool Logged(string partitionKey, string message, DateTime since = default(DateTime))
        {
            return Log(partitionKey, since).Any(row => row.ActionResult.Contains(message));
        }

        /// <summary>
        /// Writes a counter reading as Windows Azure Diagnostics does, minutesAgo before now.
        /// </summary>
        public static void PutReading(string deploymentId, double minutesAgo, double value, string role = RoleName, string counterName = Processor)
        {
            long ticks = DateTime.UtcNow.AddMinutes(-minutesAgo).Ticks;
            Put("WADPerformanceCountersDALTableName", new WADPerformanceCountersDataModel
            {
                PartitionKey = "0" + ticks, RowKey = Guid.NewGuid().ToString("N"), EventTickCount = ticks,
                DeploymentId = deploymentId, Role = role, RoleInstance = role + "_IN_0", CounterName = counterName, CounterValue = value
            });
        }

        /// <summary>
        /// Writes the deployment of the subscription's service with the role at count instances
        /// and another role at 1.
        /// </summary>
        public static void WriteDeployment(string subscriptionId, int count)
        {
            XNamespace xmlns = "http://schemas.microsoft.com/ServiceHosting/2008/10/ServiceConfiguration";
            var configuration = new XElement(xmlns + "ServiceConfiguration",
                new XElement(xmlns + "Role", new XAttribute("name", RoleName), new XElement(xmlns + "Instances", new XAttribute("count", count))),
                new XElement(xmlns + "Role", new XAttribute("name", "OtherRole"), new XElement(xmlns + "Instances", new XAttribute("count", 1))));
            Directory.CreateDirectory(Path.GetDirectoryName(DeploymentPath(subscriptionId)));
            configuration.Save(DeploymentPath(subscriptionId));
        }

        public static int InstanceCount(string subscriptionId, string roleName = RoleName)
        {
            XNamespace xmlns = "http://schemas.microsoft.com/ServiceHosting/2008/10/ServiceConfiguration";
            return (int)XElement.Load(DeploymentPath(subscriptionId)).Elements(xmlns + "Role")
                .Single(role => (string)role.Attribute("name") == roleName).Element(xmlns + "Instances").Attribute("count");
        }

        private static string DeploymentPath(string subscriptionId)
        {
            return Path.Combine(ConfigurationManager.AppSettings["ServiceManagementFolder"], subscriptionId, Service, "Production.cscfg");
        }

        private static void ChangeStore(Action<X509Store> change)
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                change(store);
            }
        }
    }
}
