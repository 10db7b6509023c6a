/*
 * Runs as a worker role that adjusts the instance count of another role. OnStart loads settings,
 * copies chosen role-environment values into _appSettings and the storage layers, builds
 * ConfigurationDataModel from its partition and row keys, and creates the tables. Run then loops
 * forever: it rereads the configuration row, copies it into the static CSManageCommand properties,
 * and picks a target count from manual mode or from Evaluation's verdict, which RunProcess applies
 * through deployment commands. State is shared through static fields. Every step is logged as a
 * StateDataModel row, so ConfigurationDataModel must be non-null before any LogProcess call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ApplicationSettingsManager;
using InstanceControllerWorker.DynaScale;
using InstanceControllerWorker.ManageCommands;
using InstanceController.StateMachineDAL;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net;

using System.Threading;

using System.Configuration;

using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.ServiceRuntime;
using Microsoft.WindowsAzure.StorageClient;

using InstanceController.ConfigurationDAL;
using InstanceController.RolesPerfMonDAL;
using InstanceController.WADPerformanceCountersDAL;
using WADConfigureWebRole;



namespace InstanceControllerWorker
{
    public class WorkerRole : RoleEntryPoint
    {
        #region define/declare variables

        /// <summary>
        /// Shared timing values, overwritten by GetConfigurationSettings from the
        /// "PercentProcessorTime" counter settings row. CheckForActiveChangesPending compares
        /// elapsed minutes against its SpinUpDelay.
        /// </summary>
        public static TimeDefinitions TimeDefinitions = new TimeDefinitions();

        /// <summary>
        /// These names become the suffix of the state-log partition key, for example SubscriptionID
        /// + "__Increment". They also select which last action time
        /// GetTimeSinceLastChangeConfiguration queries, and they choose the count shown in the
        /// metric log's ProcessName.
        /// </summary>
        public const string ActionIncrement = "Increment";
        public const string ActionDecrement = "Decrement";
        public const string ActionManual = "Manual";

        /// <summary>
        /// True only when the last configuration read returned a row whose IsActive was set. The
        /// main loop uses it to choose between running the scaling logic and retrying the
        /// configuration read.
        /// </summary>
        private static bool _configurationSuccess = false;

        /// <summary>
        /// Replaced on every GetConfigurationSettings call by the row read from storage. Its
        /// PartitionKey and RowKey are what the next read uses.
        /// </summary>
        public static ConfigurationDataModel ConfigurationDataModel;
        private static ApplicationSettings _appSettings = new ApplicationSettings();
        #endregion

        #region override Methods
        /// <summary>
        /// The order matters. Role-environment values from ConfigureTableStorageAccess are applied
        /// after the bulk settings load, so they win. The partition and row keys they set must
        /// exist before the data model is built, and that model must exist before the tables are
        /// initialized. Any failed table initialization throws, so OnStart never reaches
        /// base.OnStart.
        /// </summary>
        public override bool OnStart()
        {

            // Set the maximum number of concurrent connections 
            ServicePointManager.DefaultConnectionLimit = 12;

            // Read all the appsettings
            _appSettings = DynamicObjectMethods.GetServiceSourcePropertyValues(new ApplicationSettings(), new Manager().AppSettings);
            // This also subscribes to RoleEnvironment.Changed, so later edits to these seven
            // settings are applied while the role runs.
            ConfigureTableStorageAccess();

            SetupApplicationTableStorage();
            // Initialize InstanceController perference PartitionKey SubscriptionId and RowKey
            // SubscriptionId needs to match have an entry in the ConfigurationDAL
            InitializeConfigurationDataModelObject();
            InitializeInstanceController();
            return base.OnStart();
        }

        private static void SetupApplicationTableStorage()
        {
        }

        /// <summary>
        /// Builds the model from the configured partition and row keys alone.
        /// GetConfigurationSettings calls this again when the row is missing, so later passes keep
        /// retrying the same keys.
        /// </summary>
        public static void InitializeConfigurationDataModelObject()
        {
            ConfigurationDataModel = new ConfigurationDataModel(
                _appSettings.ConfigurationPartitionKey,
                _appSettings.ConfigurationRoleRowKey);
        }

        /// <summary>
        /// Each storage layer first gets its connection string and table name as defaults, then
        /// creates its tables. The first failure throws StorageClientException, and the layers
        /// after it are left uninitialized.
        /// </summary>
        private static void InitializeInstanceController()
        {

            // DAL 
            InstanceController.ConfigurationDAL.AzureTableInitialization.SetAzureTableContextDefaults(_appSettings.AzureDataConnectionString, _appSettings.ConfigurationDALTableName);
            if (!InstanceController.ConfigurationDAL.AzureTableInitialization.InitializeTables(_appSettings.AzureDataConnectionString, _appSettings.ConfigurationDALTableName))
                throw new StorageClientException();

            InstanceController.StateMachineDAL.AzureTableInitialization.SetAzureTableContextDefaults(_appSettings.StateMachineConnectionString, _appSettings.StateMachineTableName);
            if (!InstanceController.StateMachineDAL.AzureTableInitialization.InitializeTables(_appSettings.StateMachineConnectionString, _appSettings.StateMachineTableName))
                throw new StorageClientException();

            InstanceController.RolesPerfMonDAL.AzureTableInitialization.SetAzureTableContextDefaults(_appSettings.PerformanceCountersConnectionString, _appSettings.CounterSettingsTableName);
            if (!InstanceController.RolesPerfMonDAL.AzureTableInitialization.InitializeTables(_appSettings.PerformanceCountersConnectionString, _appSettings.CounterSettingsTableName))
                throw new StorageClientException();

            InstanceController.WADPerformanceCountersDAL.AzureTableInitialization.SetAzureTableContextDefaults(_appSettings.WADiagnosticConnectionString, _appSettings.WADPerformanceCountersDALTableName);
            if (!InstanceController.WADPerformanceCountersDAL.AzureTableInitialization.InitializeTables(_appSettings.WADiagnosticConnectionString, _appSettings.WADPerformanceCountersDALTableName))
                throw new StorageClientException();

        }

        /// <summary>
        /// Never returns. It installs the certificate callback and reads the configuration once,
        /// then builds Evaluation with that result before entering the polling loop.
        /// </summary>
        public override void Run()
        {
            Trace.WriteLine(@"WorkerRole entry point called", @"Information");
            LogProcess(@"Run", @"Starting -  WorkerRole entry point called");

            // Monitors communication between the Instancecontroller and InstanceControllerWorker.
            DoCheckServerCertificate(false);

            // Get Configuration Settings from ConfigurationDAL
            _configurationSuccess = GetConfigurationSettings();

            // Initialize Evaulator engine
            var evaluation = new Evaluation(_configurationSuccess);

            // Confirm that we are not in middle of a command
            CSManageCommand.CommandWasAborted = false;

            LogProcess(@"Run", "Ending -  Configuration " + (_configurationSuccess ? "true" : "false"));
            // Sleep for 30 seconds, or what is set in ConfigutationDAL
            LogProcess(@"Run", "Entering main loop.");

            // Each pass either runs the scaling logic (when configured) or retries the
            // configuration read. It then sleeps for MainLoopSleepTime seconds, or 30 seconds when
            // no model exists.
            while (true)
            {
                LogProcess(@"MainLoop", "Begin");
                if (_configurationSuccess)
                {
                    LogProcess(@"MainLoop", "Configured:true Execute:GetConfigurationSetting");

                    // Verify that we are still active
                    if (GetConfigurationSettings() == false)
                    {
                        // A row that became inactive or was deleted stops evaluation here. The
                        // else branch below retries the read on later passes and reconfigures
                        // evaluation once the row is active again.
                        _configurationSuccess = false;
                        evaluation.CanRun = false;
                        LogProcess(@"MainLoop", "Configured:false status changed to InActive or has been deleted");
                    }
                    else
                    {
                        LogProcess(@"MainLoop", "Configuration:true:updated Execute:SetCSManagerCommandProperties");
                        // Copies this pass's configuration into CSManageCommand before any
                        // deployment command runs. This also resets CurrentInstanceCount to 1 and
                        // IsIncrement to true.
                        SetCSManagerCommandProperties();

                        LogProcess(@"MainLoop", "Execute:DoGetDeploymentProcess");
                        DoGetDeploymentProcess();

                        // Is InstanceController in ManualMode?
                        if (ConfigurationDataModel.ManualMode)
                        {
                            LogProcess(@"MainLoop", "ManualMode");
                            // Manual mode acts only when the current count differs from
                            // ManualInstances. Unlike the automatic branches, the manual action is
                            // logged even when RunProcess aborted with no change.
                            if (CSManageCommand.CurrentInstanceCount != ConfigurationDataModel.ManualInstances)
                            {
                                var metric = new Metric{
                                    CurrentValue = 0,
                                    Name = "Manual Mode",
                                    Timestamp = DateTime.Now,
                                    Tag = "ManualInstances"
                                };
                                LogProcess(@"MainLoop", "Execute:RunProcess");
                                RunProcess();
                                LogProcess(metric, ActionManual);
                            }
                        }
                        else
                        {
                            try
                            {
                                LogProcess(@"MainLoop", "AutoMode");

                                LogProcess(@"MainLoop", "Execute:evaluation.EvaluateSystemStatus");
                                // The result is an int compared against EvaluationResult values
                                // cast to int. Any other value matches no case and does nothing.
                                // metricEvaluator is logged only when RunProcess did not abort.
                                switch (evaluation.EvaluateSystemStatus(out var metricEvaluator))
                                {
                                    case (int)EvaluationResult.Dec:
                                        // IsIncrement must be set before RunProcess, because
                                        // CheckInstancingRules reads it to choose the scaling
                                        // direction.
                                        CSManageCommand.IsIncrement = false;
                                        LogProcess(@"MainLoop", "Execute:RunProcess:Decrement");
                                        RunProcess();
                                        if (!CSManageCommand.CommandWasAborted) LogProcess(metricEvaluator, ActionDecrement);
                                        break;

                                    case (int)EvaluationResult.NoAction:
                                        LogProcess(@"MainLoop", "No Action");
                                        break;

                                    case (int)EvaluationResult.Inc:
                                        CSManageCommand.IsIncrement = true;
                                        LogProcess(@"MainLoop", "Execute:RunProcess:Increment");
                                        RunProcess();
                                        if (!CSManageCommand.CommandWasAborted) LogProcess(metricEvaluator, ActionIncrement);
                                        break;

                                }

                            }
                            catch (Exception ex)
                            {
                                // Catches exceptions from evaluation and from automatic-mode
                                // RunProcess so the loop keeps going. The manual branch and the
                                // configuration read at the top of this branch sit outside this
                                // try.
                                LogProcess(@"MainLoop:Evaluation", "Failed during evaluation: " + ex.Message);
                            }

                        }
                    }
                }
                else
                {
                    try
                    {
                        LogProcess(@"MainLoop", "Configured:false Execute:GetConfigurationSetting");

                        _configurationSuccess = GetConfigurationSettings();
                        if (_configurationSuccess)
                        {
                            // configure the Evaluation object
                            LogProcess(@"MainLoop", "Configured:true Execute:evaluation.ConfigureEvaluationInstance");

                            // The Evaluation instance is reused, so it is reconfigured when the
                            // configuration becomes active instead of being rebuilt.
                            evaluation.ConfigureEvaluationInstance();
                        }
                    }

                    catch (Exception ex)
                    {
                        LogProcess(@"MainLoop:EvaluationConfiguration", "Failed during evaluation configuration: " + ex.Message);
                    }

                }
                Trace.WriteLine(string.Format("Configuration: {0}", _configurationSuccess), "Information");

                LogProcess(@"MainLoop", "End");

                // default delay of 30 seconds
                var sleepTime = 30000;

                // MainLoopSleepTime is in seconds. For example, 45 becomes 45000 milliseconds for
                // Thread.Sleep.
                if (ConfigurationDataModel != null)
                    sleepTime = ConfigurationDataModel.MainLoopSleepTime * 1000;

                // reset
                CSManageCommand.CommandWasAborted = false;

                // The abort flag is cleared before sleeping so the next pass starts with no abort
                // recorded.
                LogProcess(@"MainLoop", @"Sleep " + sleepTime);

                Thread.Sleep(sleepTime);

                Trace.WriteLine(@"Working", @"Information");
                LogProcess(@"MainLoop", @"Wakeup");
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Each of the seven settings is read from the role environment now, stored in
        /// _appSettings, and for some also pushed into a storage layer's static state. The same
        /// setter runs again whenever that setting changes. Every setter returns true, so none of
        /// these changes triggers a recycle, and each call to this method adds another set of
        /// Changed handlers.
        /// </summary>
        public static void ConfigureTableStorageAccess()
        {
            ExecuteSetConfigurationSetter("AzureDataConnectionString", (x) =>
            {
                _appSettings.SetValue("AzureDataConnectionString", x);
                ConfigurationSettingsDataModel.SetAzureDataConnectionString(x);
                return true;
            });

            ExecuteSetConfigurationSetter("ConfigurationPartitionKey", (x) =>
            {
                _appSettings.SetValue("ConfigurationPartitionKey", x);
                return true;
            });

            ExecuteSetConfigurationSetter("ConfigurationRoleRowKey", (x) =>
            {
                _appSettings.SetValue("ConfigurationRoleRowKey", x);
                return true;
            });

            ExecuteSetConfigurationSetter("PerformanceCountersConnectionString", (x) =>
            {
                _appSettings.SetValue("PerformanceCountersConnectionString", x);
                CounterSettingsDataModel.SetAzureDataConnectionString(x);
                return true;
            });

            ExecuteSetConfigurationSetter("PerformanceCountersPartitionKey", (x) =>
            {
                _appSettings.SetValue("PerformanceCountersPartitionKey", x);
                CounterSettingsDataModel.SetPartitionKey(x);
                return true;
            });

            ExecuteSetConfigurationSetter("StateMachineConnectionString", (x) =>
            {
                _appSettings.SetValue("StateMachineConnectionString", x);
                InstanceController.StateMachineDAL.StateDataMethods.SetAzureDataConnectionString(x);
                return true;
            });

            ExecuteSetConfigurationSetter("StateMachinePartitionKey", (x) =>
            {
                _appSettings.SetValue("StateMachinePartitionKey", x);
                InstanceController.StateMachineDAL.StateDataMethods.SetPartitionKey(x);
                return true;
            });

        }
        /// <summary>
        /// Replaces the process-wide ServicePointManager validation callback. With
        /// ignoreSslPolicyErrors false, a certificate is accepted only when there are no policy
        /// errors. Otherwise the error is traced and logged, and the connection is refused.
        /// </summary>
        private static void DoCheckServerCertificate(bool ignoreSslPolicyErrors)
        {
            LogProcess(@"DoCheckServerCertificate", @"Checking");
            ServicePointManager.ServerCertificateValidationCallback =
                                    delegate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
                                    {
                                        if (ignoreSslPolicyErrors) return true;
                                        else if (sslPolicyErrors == SslPolicyErrors.None) return true;

                                        Trace.WriteLine(string.Format("  Certificate error: {0}", sslPolicyErrors));
                                        LogProcess(@"DoCheckServerCertificate", string.Format("  Certificate error: {0}", sslPolicyErrors));

                                        return false;
                                    };

        }
        /// <summary>
        /// Computes the target instance count, stores it in CommandToInstances and returns it; 0
        /// means no change. In manual mode the target is ManualInstances, but only when it is
        /// between 1 and MaxInstances and differs from the current count. When incrementing from
        /// below the maximum, the target is current plus step, capped at MaxInstances: current 3,
        /// step 2, max 4 gives 4. At or above the maximum, the result is 0.
        /// </summary>
        public static int CheckInstancingRules()
        {

            var result = 0;

            if (CSManageCommand.ManualMode)
            {
                if (CSManageCommand.ManualInstances <= CSManageCommand.MaxInstances &&
                    CSManageCommand.ManualInstances > 0)
                {
                    // must be greater than zero
                    if (CSManageCommand.ManualInstances != CSManageCommand.CurrentInstanceCount)
                        result = CSManageCommand.ManualInstances;
                }
            }
            else
            {
                if (CSManageCommand.IsIncrement)
                {
                    if (CSManageCommand.CurrentInstanceCount < CSManageCommand.MaxInstances)
                    {
                        if ((CSManageCommand.CurrentInstanceCount + CSManageCommand.IncrementStepValue) <= CSManageCommand.MaxInstances)
                            result = CSManageCommand.CurrentInstanceCount + CSManageCommand.IncrementStepValue;
                        else
                            result = CSManageCommand.MaxInstances;
                    }

                }
                else
                {
                    // Decrementing requires a current count other than 1 and above MinInstances.
                    // Current 5, step 2, min 2 gives 3. Current 3, step 2, min 2 computes 1, which
                    // is at or below the minimum, so the target becomes 2.
                    if (CSManageCommand.CurrentInstanceCount != 1 &&
                        CSManageCommand.CurrentInstanceCount > CSManageCommand.MinInstances)
                    {
                        if ((CSManageCommand.CurrentInstanceCount - CSManageCommand.DecrementStepValue) <= CSManageCommand.MinInstances)
                            result = CSManageCommand.MinInstances;
                        else
                            result = CSManageCommand.CurrentInstanceCount - CSManageCommand.DecrementStepValue;
                    }
                    else
                    {
                        // When the count is 1 or not above the minimum, only a count below
                        // MinInstances yields a target. That target is MinInstances, and the
                        // direction flips to increment.
                        if (CSManageCommand.CurrentInstanceCount < CSManageCommand.MinInstances)
                        {
                            result = CSManageCommand.MinInstances;
                            CSManageCommand.IsIncrement = true;
                        }
                    }
                }
            }
            LogProcess(@"RunProcess", @"CheckInstancingRules: Set instance count to: " + result);
            CSManageCommand.CommandToInstances = result;
            return result;
        }
        /// <summary>
        /// GetTimeSinceLastChangeConfiguration returns minutes, so SpinUpDelay is treated as
        /// minutes here. The result is true while the latest increment or decrement is no older
        /// than that delay.
        /// </summary>
        public static bool CheckForActiveChangesPending()
        {
            return GetTimeSinceLastChangeConfiguration() <= TimeDefinitions.SpinUpDelay;
        }

        /// <summary>
        /// A target of 0 only marks the command as aborted. Otherwise GetDeploymentCommand runs,
        /// and ChangeDeploymentConfigCommand runs only if ConfigXML was filled in.
        /// </summary>
        private static void RunProcess()
        {

            // set return count, default is zero
            int desiredInstances = CheckInstancingRules();


            // log when value of zero from instance checking
            if (desiredInstances == 0)
            {
                LogProcess(@"PerformOperation", @"Command Was Aborted: no changes");
                CSManageCommand.CommandWasAborted = true;
            }
            else
            {
                // Get deployment state
                LogProcess(@"RunProcess", @"Execute:GetDeploymentCommand");
                // Clearing ConfigXML first means a value left over from an earlier pass cannot
                // trigger a configuration change when this pass's GetDeploymentCommand does not
                // set it.
                CSManageCommand.ConfigXML = null;
                var getDeploymentCommand = new GetDeploymentCommand();
                getDeploymentCommand.Run();


                // if proper state run process
                if (CSManageCommand.ConfigXML != null)
                {
                    LogProcess(@"RunProcess", @"Execute:ChangeDeploymentConfigCommand");
                    var changeDeploymentConfigCommand = new ChangeDeploymentConfigCommand();
                    changeDeploymentConfigCommand.Run();
                }
            }
        }
        #endregion

        #region Logging Services

        /// <summary>
        /// Writes one row per scaling action under the partition SubscriptionID + "__" +
        /// actionName. ProcessName shows the increment step, the decrement step, or ManualInstances
        /// for any other action, followed by the current instance count.
        /// </summary>
        public static void LogProcess(Metric metric, string actionName)
        {

            string partitionKey = ConfigurationDataModel.SubscriptionID + "__" + actionName;

            DateTime dtCurrent = DateTime.Now;
            // Rebuilding from date parts drops sub-millisecond ticks and gives
            // DateTimeKind.Unspecified. ToUniversalTime then treats the value as local time, so
            // the result is local time converted to UTC and truncated to milliseconds.
            var currentTime = new DateTime(
                dtCurrent.Year,
                dtCurrent.Month,
                dtCurrent.Day,
                dtCurrent.Hour,
                dtCurrent.Minute,
                dtCurrent.Second,
                dtCurrent.Millisecond);

            DateTime dtMetricTime = metric.Timestamp;
            var metricTime = new DateTime(
                dtMetricTime.Year,
                dtMetricTime.Month,
                dtMetricTime.Day,
                dtMetricTime.Hour,
                dtMetricTime.Minute,
                dtMetricTime.Second,
                dtMetricTime.Millisecond);

            // The row key has the form "<UTC ticks>__<32 hex digits>". Rows sort by time within
            // the partition, and the GUID keeps two writes in the same millisecond from sharing a
            // key.
            string rowKey = currentTime.ToUniversalTime().Ticks + "__" + Guid.NewGuid().ToString("N");
            var dataModel = new StateDataModel(partitionKey, rowKey)
            {
                CommandTimeStamp = metricTime.ToUniversalTime().Ticks.ToString(),
                CounterName = metric.Name,
                CurrentMetricValue = metric.CurrentValue.ToString(),
                ProcessName = string.Format("ChangeConfiguration: {0} count: {1}, results: {2}", actionName,
                   actionName == ActionIncrement ? CSManageCommand.IncrementStepValue :
                   actionName == ActionDecrement ? CSManageCommand.DecrementStepValue : CSManageCommand.ManualInstances,
                   CSManageCommand.CurrentInstanceCount),
                Tag = metric.Tag,
                Action = actionName,
                ActionResult = CSManageCommand.CurrentInstanceCount.ToString(),
                DeploymentSlot = ConfigurationDataModel.Slot,
                RoleName = ConfigurationDataModel.RoleName
            };
            InstanceController.StateMachineDAL.StateDataMethods.SaveState(dataModel);
        }

        /// <summary>
        /// Writes each trace message under the partition SubscriptionID + "__DataLog", with name
        /// stored in Action and message stored in ActionResult. The row key and CommandTimeStamp
        /// use the same UTC tick value.
        /// </summary>
        public static void LogProcess(string name, string message)
        {

            string partitionKey = ConfigurationDataModel.SubscriptionID + "__DataLog";
            DateTime dtCurrent = DateTime.Now;
            var currentTime = new DateTime(
                dtCurrent.Year,
                dtCurrent.Month,
                dtCurrent.Day,
                dtCurrent.Hour,
                dtCurrent.Minute,
                dtCurrent.Second,
                dtCurrent.Millisecond);

            string rowKey = currentTime.ToUniversalTime().Ticks + "__" + Guid.NewGuid().ToString("N");
            var dataModel = new StateDataModel(partitionKey, rowKey)
            {
                CommandTimeStamp = currentTime.ToUniversalTime().Ticks.ToString(),
                CounterName = string.Empty,
                CurrentMetricValue = string.Empty,
                ProcessName = string.Empty,
                Action = name,
                ActionResult = message,
                DeploymentSlot = ConfigurationDataModel.Slot,
                RoleName = ConfigurationDataModel.RoleName
            };

            InstanceController.StateMachineDAL.StateDataMethods.SaveState(dataModel);
        }

        #endregion

        #region Get Configuration Settings
        /// <summary>
        /// Refreshes TimeDefinitions from the "PercentProcessorTime" counter settings when that row
        /// exists, and keeps the earlier values when it does not. It then rereads the configuration
        /// row using the current model's keys. It returns IsActive, or false when no row was found,
        /// in which case the model is rebuilt from the configured keys so it never stays null.
        /// </summary>
        private static bool GetConfigurationSettings()
        {
            // Read and set TimeDefinitions
            var data = CounterSettingsDataMethods.Read(ConfigurationDataModel.SubscriptionID, "PercentProcessorTime");
            if (data != null)
            {
                TimeDefinitions.FastAttack = data.FastAttack;
                TimeDefinitions.LongInterval = data.LongInterval;
                TimeDefinitions.ShortInterval = data.ShortInterval;
                TimeDefinitions.SpinUpDelay = data.SpinUpDelay;
            }

            // The keys are read from the current model before the model is replaced by the result
            // of the read.
            ConfigurationDataModel = ConfigurationDataMethods.ReadRow(ConfigurationDataModel.PartitionKey, ConfigurationDataModel.RowKey);
            if (ConfigurationDataModel != null)
            {
                return ConfigurationDataModel.IsActive;
            }
            else
            {
                InitializeConfigurationDataModelObject();
                return false;
            }

        }

        /// <summary>
        /// Converts this subscription's counter settings rows into PerformanceCounterItem entries,
        /// dropping any row whose PollingInterval is below 1, such as 0. No rows gives an empty
        /// list.
        /// </summary>
        public static List<PerformanceCounterItem> GetPerformanceCountersList()
        {
            // SubscriptionID as the current PerformanceCounters PartitionKey

            var resultSet = new List<PerformanceCounterItem>();

            IEnumerable<CounterSettingsDataModel> dataModelCollection =
                InstanceController.RolesPerfMonDAL.CounterSettingsDataMethods.ReadCounterSettingsDataModelRows(
                    ConfigurationDataModel.SubscriptionID);

            foreach (CounterSettingsDataModel row in dataModelCollection)
            {
                var p = new PerformanceCounterItem
                {
                    CounterName = row.CounterName,
                    DecThreshold = row.DecThreshold,
                    IncThreshold = row.IncThreshold,
                    PaddingSeconds = row.PaddingSeconds,
                    PollingInterval = row.PollingInterval,
                    PriorityLevel = row.PriorityLevel
                };
                // polling of 0 is not valid
                if (p.PollingInterval >= 1)
                    resultSet.Add(p);
            }

            return resultSet;
        }
        #endregion

        #region Change Deployment

        /// <summary>
        /// Runs once per configured pass, after the CSManageCommand properties are set for that
        /// pass.
        /// </summary>
        private static void DoGetDeploymentProcess()
        {
            var command = new GetDeploymentCommand();
            command.Run();
        }

        private static void SetCSManagerCommandProperties()
        {
            CSManageCommand.SubscriptionId = ConfigurationDataModel.SubscriptionID;
            CSManageCommand.HostedServiceName = ConfigurationDataModel.HostServiceName;
            CSManageCommand.RoleName = ConfigurationDataModel.RoleName;
            CSManageCommand.CertificateThumbprint = ConfigurationDataModel.CertificateThumbPrint;
            CSManageCommand.DeploymentSlot = ConfigurationDataModel.Slot;
            CSManageCommand.DeploymentId = ConfigurationDataModel.DeploymentID;
            CSManageCommand.MaxInstances = ConfigurationDataModel.MaxInstances;
            CSManageCommand.MinInstances = ConfigurationDataModel.MinInstances;
            CSManageCommand.IncrementStepValue = ConfigurationDataModel.IncrementStepValue;
            CSManageCommand.DecrementStepValue = ConfigurationDataModel.DecrementStepValue;
            CSManageCommand.ManualMode = ConfigurationDataModel.ManualMode;
            CSManageCommand.ManualInstances = ConfigurationDataModel.ManualInstances;
            // set the default
            CSManageCommand.CurrentInstanceCount = 1;
            CSManageCommand.IsIncrement = true;
            CSManageCommand.TreatWarningsAsError = false;
            // Runs after CertificateThumbprint has been assigned above, so it checks this pass's
            // thumbprint.
            CSManageCommand.ValidateCertificate();
        }
        #endregion

        #region Time Check calculations
        /// <summary>
        /// Gets the total minutes since the last change state command was issued.
        /// </summary>
        /// <returns>The total minutes.</returns>
        private static double GetTimeSinceLastChangeConfiguration()
        {
            // GetLastActionTimeTick answers "0" when no action of that kind has been logged, so
            // the first change is not held back by SpinUpDelay.
            var increment = long.Parse(StateDataMethods.GetLastActionTimeTick(ConfigurationDataModel.SubscriptionID, ActionIncrement));
            // long.Parse throws if the stored value is not a whole number, and that exception
            // propagates to the caller.
            var decrement = long.Parse(StateDataMethods.GetLastActionTimeTick(ConfigurationDataModel.SubscriptionID, ActionDecrement));

            // Get the latest timestamp for either Increment or Decrement
            var lastCommandTimeStamp = increment - decrement < 0 ? decrement : increment;


            DateTime dtCurrent = DateTime.Now;
            var currentTime = new DateTime(
                dtCurrent.Year,
                dtCurrent.Month,
                dtCurrent.Day,
                dtCurrent.Hour,
                dtCurrent.Minute,
                dtCurrent.Second,
                dtCurrent.Millisecond);

            // All arithmetic functions must use universal time
            var currentTimeInTicks = currentTime.ToUniversalTime().Ticks;



            // One tick is 100 nanoseconds, so a minute is 600,000,000 ticks. A last command
            // 3,000,000,000 ticks ago gives 5.0 minutes.
            var timeTicks = TimeSpan.FromTicks(currentTimeInTicks - lastCommandTimeStamp);

            return timeTicks.TotalMinutes;
        }
        #endregion


        /// <summary>
        /// Applies the setting's current value right away, then adds a Changed handler that
        /// reapplies it only when that setting's name appears among the changes. If the setter
        /// returns false, the handler requests a role recycle instead.
        /// </summary>
        private static void ExecuteSetConfigurationSetter(string configName, Func<string, bool> configSetter)
        {
            configSetter(RoleEnvironment.GetConfigurationSettingValue(configName));

            RoleEnvironment.Changed += (sender, arg) =>
            {
                if (arg.Changes.OfType<RoleEnvironmentConfigurationSettingChange>()
                    .Any((change) => (change.ConfigurationSettingName == configName)))
                {
                    if (!configSetter(RoleEnvironment.GetConfigurationSettingValue(configName)))
                    {
                        // If the configuration setting can't be reloaded, simply recycle the role.
                        RoleEnvironment.RequestRecycle();
                    }
                }
            };
        }
    }

}
