using ApplicationSettingsManager;
using InstanceController.RolesPerfMonDAL;
using InstanceController.WADPerformanceCountersDAL;
using InstanceControllerWorker.ManageCommands;
using Microsoft.Samples.WindowsAzure.ServiceManagement;
using Microsoft.WindowsAzure;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using WADConfigureWebRole;

namespace InstanceControllerWorker.DynaScale
{
    /// <summary>
    /// Decides Inc, Dec or NoAction for the role from processor load averaged over a fast, a short
    /// and a long window.
    /// </summary>
    public class Evaluation
    {
        public static List<CounterSettingsDataModel> CounterSettingsDataModelList;
        private bool _canRun;

        public bool CanRun
        {
            get { return _canRun; }
            set { _canRun = value; }
        }
        protected List<Metric> Metrics { get; set; }


        private string _deploymentId = String.Empty;
        private string _roleName = String.Empty;

        /// <summary>
        /// When configuration failed, evaluation stays off and no settings are read.
        /// </summary>
        public Evaluation(bool configurationSuccess)
        {
            _canRun = configurationSuccess;
            if (!configurationSuccess)
                return;

            ConfigureEvaluationInstance();
        }

        /// <summary>
        /// Any exception disables evaluation. Turning it on here needs at least one counter
        /// setting, a deployment id and a role name.
        /// </summary>
        public bool ConfigureEvaluationInstance()
        {
            try
            {
                CounterSettingsDataModelList = CounterSettingsDataMethods.ReadCounterSettingsDataModelRows(WorkerRole.ConfigurationDataModel.SubscriptionID).ToList();

                _deploymentId = WorkerRole.ConfigurationDataModel.DeploymentID;
                _roleName = WorkerRole.ConfigurationDataModel.RoleName;

                _canRun = CounterSettingsDataModelList.Count > 0 && !String.IsNullOrEmpty(_deploymentId) && !String.IsNullOrEmpty(_roleName);
            }
            catch (Exception)
            {
                _canRun = false;
            }

            return _canRun;
        }

        public int EvaluateSystemStatus(out Metric counterMetric)
        {
            counterMetric = null;

            // No decision is made while an earlier change is still pending. In these early returns
            // counterMetric stays null.
            if (!_canRun)
                return (int)EvaluationResult.NoAction;

            if (WorkerRole.CheckForActiveChangesPending())
                return (int)EvaluationResult.NoAction;

            int evaluation = (int)EvaluationResult.NoAction;

            Metrics = GetMetricData(_roleName, _deploymentId);

            int indexer = 0;
            int[] indications = new int[3];
            double[] counterValues = new double[3];
            DateTime timestamp = DateTime.Now;
            
            // Processor metrics arrive in fast, short, long order. A window with no data is
            // skipped, so later windows move down one slot and unfilled slots keep 0.
            foreach(Metric m in Metrics)
            {
                if (m.Name == "\\Processor(_Total)\\% Processor Time")
                {
                    timestamp = m.Timestamp;
                    counterValues[indexer] = m.CurrentValue;

                    // Inc is tested first, so a value at or above IncThreshold wins even when it
                    // is also at or below DecThreshold.
                    if (m.CurrentValue >= m.IncThreshold)
                    {
                        indications[indexer] = (int)EvaluationIndication.Inc;
                    }
                    else if (m.CurrentValue <= m.DecThreshold)
                    {
                        indications[indexer] = (int)EvaluationIndication.Dec;
                    }
                    else
                    {
                        indications[indexer] = (int)EvaluationIndication.NoInd;
                    }

                    indexer++;
                }
            }

            //Count must be 3 or less
            if (indexer > 0 && indexer <= 3)
            {
                // The rules below run in sequence, and a later match overwrites an earlier one.
                // With no match the result is NoAction and the short-window value is reported.
                indexer = 1;  // set to short term sample

                // if the FastAttack and Shot periods are Inc, lets Inc, period 1 values
                if (indications[0] == (int)EvaluationIndication.Inc && indications[1] == (int)EvaluationIndication.Inc)
                {
                    evaluation = (int)EvaluationResult.Inc;
                    indexer = 1;  // choose the 5 sample, period one values
                }

                // if the FastAttack period is Inc, but the Shot and Long are NoInd, lets Inc, period 1 values
                if (indications[0] == (int)EvaluationIndication.Inc && indications[1] == (int)EvaluationIndication.NoInd && indications[2] == (int)EvaluationIndication.NoInd)
                {
                    evaluation = (int)EvaluationResult.Inc;
                    indexer = 0;  // choose the 20 sample, period one values
                }

                // if the FastAttack period is Inc, but the Shot period is dec and the Long is NoInd or less lets NoAction, period 1 values
                if (indications[0] == (int)EvaluationIndication.Inc && indications[1] == (int)EvaluationIndication.Dec && indications[2] == (int)EvaluationIndication.NoInd)
                {
                    evaluation = (int)EvaluationResult.NoAction;
                    indexer = 1;  // choose the 5 sample, period one values
                }

                // if the FastAttack period is NoInd or less but the Shot period is Dec and the Long is NoInd or less lets Dec, period 1 values
                if (indications[0] <= (int)EvaluationIndication.NoInd && indications[1] == (int)EvaluationIndication.Dec && indications[2] <= (int)EvaluationIndication.NoInd)
                {
                    evaluation = (int)EvaluationResult.Dec;
                    indexer = 1;  // choose the 5 sample, period one values
                }

                // if the FastAttack period is NoInd or less but the Shot period is NoInd and the Long is NoInd or less lets NoAction, period 1 values
                if (indications[0] <= (int)EvaluationIndication.NoInd && indications[1] == (int)EvaluationIndication.NoInd && indications[2] <= (int)EvaluationIndication.NoInd)
                {
                    evaluation = (int)EvaluationResult.NoAction;
                    indexer = 1;  // choose the 5 sample, period one values
                }

                // if the FastAttack period is NoInd or less but the Shot period is NoInd and the Long is Inc or none lets NoAction, period 1 values
                if (indications[0] <= (int)EvaluationIndication.NoInd && indications[1] == (int)EvaluationIndication.NoInd && indications[2] >= (int)EvaluationIndication.NoInd)
                {
                    evaluation = (int)EvaluationResult.NoAction;
                    indexer = 1;  // choose the 5 sample, period one values
                }
                
                // if the FastAttack period is missing or NotInd but the Shot period is NoInd and the Long is Inc or none lets NoAction, period 1 values
                if (indications[0] == (int)EvaluationIndication.NoInd && indications[1] == (int)EvaluationIndication.NoInd && indications[2] >= (int)EvaluationIndication.NoInd)
                {
                    evaluation = (int)EvaluationResult.NoAction;
                    indexer = 1;  // choose the 5 sample, period one values
                }
                

                Trace.WriteLine(String.Format("Indicators {0}, {1}, {2}", indications[0], indications[1], indications[2]));
                Trace.WriteLine(String.Format("Values {0}, {1}, {2}", counterValues[0], counterValues[1], counterValues[2]));

                // The reported metric carries no thresholds. Its timestamp comes from the last
                // processor metric, which is the time that metric was computed.
                counterMetric = new Metric()
                {
                    Name = "PercentProcessorTime",
                    CurrentValue = counterValues[indexer],
                    Tag = _roleName,
                    Timestamp = timestamp
                };

            }
            
            return evaluation;
        }

        // Returns all the metrics based on table data
        public List<Metric> GetMetricData(string roleName, string deploymentID)
        {
            List<Metric> metrics = new List<Metric>();

            var performanceCountersList = WorkerRole.GetPerformanceCountersList();

            foreach (PerformanceCounterItem perfCounter in performanceCountersList)
            {
                if (perfCounter.CounterName == "\\Processor(_Total)\\% Processor Time")
                {
                    var faMetric = CalculateMetricsFromDiagnostics(perfCounter, WorkerRole.TimeDefinitions.FastAttack, roleName, deploymentID);
                    if (faMetric != null)
                        metrics.Add(faMetric);

                    var stMetric = CalculateMetricsFromDiagnostics(perfCounter, WorkerRole.TimeDefinitions.ShortInterval, roleName, deploymentID);
                    if (stMetric != null)
                        metrics.Add(stMetric);

                    var ltMetric = CalculateMetricsFromDiagnostics(perfCounter, WorkerRole.TimeDefinitions.LongInterval, roleName, deploymentID);
                    if (ltMetric != null)
                        metrics.Add(ltMetric);
                }
                else
                {
                    var stMetric = CalculateMetricsFromDiagnostics(perfCounter, WorkerRole.TimeDefinitions.ShortInterval, roleName, deploymentID);
                    if (stMetric != null)
                        metrics.Add(stMetric);
                }
            }

            return metrics;
        }

        static Metric CalculateMetricsFromDiagnostics(PerformanceCounterItem performanceCounterItem, double sampleWindow, string roleName, string deploymentID)
        {
            List<WADPerformanceCountersDataModel> counters = null;
            try
            {
                // A failed retrieval is logged and handled like an empty result, so the method
                // returns null.
                counters = WADPerformanceCountersDataMethods.RetrievePerformanceCounterValues(deploymentID, roleName, DateTime.Now.Subtract(TimeSpan.FromMinutes(1)), performanceCounterItem.CounterName, sampleWindow);
            }
            catch(Exception e)
            {
                Trace.WriteLine(String.Format("Unable to retrieve Performance Counters {0}", e.Message));
            }
            
            int decThreshold = performanceCounterItem.DecThreshold;
            int incThreshold = performanceCounterItem.IncThreshold;

            if (counters != null && counters.Count > 0)
            {
                // Only the first counter-name group is kept, and its timestamp is the evaluation
                // time. Readings 40, 45 and 50.5 average 45.1667 and round to 45.17. At a midpoint
                // Math.Round rounds to the even digit.
                var result = counters.GroupBy(p => p.CounterName) // group by the performance counter name
                           .Select(g => new Metric() 
                           {
                               Name = g.Key, 
                               CurrentValue = Math.Round(g.Average(p => p.CounterValue), 2), 
                               Tag = roleName, 
                               Timestamp = DateTime.Now, 
                               DecThreshold = decThreshold, 
                               IncThreshold = incThreshold
                           })
                           .FirstOrDefault();

                return result;
            }

            return null;

        }
    }
}
