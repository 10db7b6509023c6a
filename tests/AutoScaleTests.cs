using System;
using System.Linq;
using InstanceController.RolesPerfMonDAL;
using InstanceControllerWorker.DynaScale;
using InstanceControllerWorker.ManageCommands;
using Xunit;

namespace InstanceControllerWorker.Tests
{
    [Collection("Role")]
    public class AutoScaleTests
    {
        /// <summary>
        /// Starts the role in auto mode on a deployment of count instances, with the processor
        /// counter's settings (Inc at 70, Dec at 20; windows of 5, 10 and 20 minutes) and the
        /// given readings, all 3 minutes old. Azurite keeps a whole number written as a double as
        /// an Int32, which the double column doesn't read, so the readings have fractions.
        /// </summary>
        private static string StartAutoMode(int count, params double[] readings)
        {
            string sub = "auto" + Guid.NewGuid().ToString("N");
            RoleFixture.Start(sub);
            RoleFixture.WriteDeployment(sub, count);
            PutCounterSettings(sub);
            foreach (double reading in readings)
                RoleFixture.PutReading(sub, 3, reading);
            RoleFixture.Put("ConfigurationDALTableName", RoleFixture.Row(sub));
            return sub;
        }

        private static void PutCounterSettings(string sub)
        {
            RoleFixture.Put("CounterSettingsTableName", new CounterSettingsDataModel
            {
                PartitionKey = sub, RowKey = "PercentProcessorTime", CounterName = RoleFixture.Processor, IncThreshold = 70, DecThreshold = 20,
                PollingInterval = 1, FastAttack = 5, ShortInterval = 10, LongInterval = 20, SpinUpDelay = 15
            });
        }

        private static int Passes(string sub)
        {
            return RoleFixture.Log(sub + "__DataLog").Count(log => log.ActionResult == "Sleep 1000");
        }

        [Fact]
        public void HighLoadScalesOutUpToMaxInstances()
        {
            string sub = StartAutoMode(2, 90.5, 95.5);
            RoleFixture.WhileRunning(() =>
            {
                Assert.True(RoleFixture.WaitFor(() => RoleFixture.InstanceCount(sub) == 4));
                Assert.True(RoleFixture.WaitFor(() => RoleFixture.Log(sub + "__Increment").Count == 1));
            });
        }

        [Fact]
        public void LowLoadScalesInOnceWithinSpinUpDelay()
        {
            string sub = StartAutoMode(4, 10.5, 15.5);
            RoleFixture.WhileRunning(() =>
            {
                Assert.True(RoleFixture.WaitFor(() => RoleFixture.InstanceCount(sub) == 3));
                int passes = Passes(sub);
                Assert.True(RoleFixture.WaitFor(() => Passes(sub) > passes + 2));
                Assert.Equal(3, RoleFixture.InstanceCount(sub));
                Assert.Single(RoleFixture.Log(sub + "__Decrement"));
            });
        }

        [Fact]
        public void NoDiagnosticsRowsChangeNothing()
        {
            string sub = StartAutoMode(3);
            RoleFixture.WhileRunning(() =>
            {
                Assert.True(RoleFixture.WaitFor(() => Passes(sub) > 2));
                Assert.True(RoleFixture.Logged(sub + "__DataLog", "No Action"));
                Assert.Equal(3, RoleFixture.InstanceCount(sub));
            });
        }

        [Theory]
        [InlineData(true, 3, true, 2, 2, 3)]   // manual, in range
        [InlineData(true, 5, true, 2, 2, 0)]   // manual, above MaxInstances
        [InlineData(false, 0, true, 3, 2, 4)]  // increment capped at MaxInstances
        [InlineData(false, 0, false, 4, 2, 2)] // decrement floored at MinInstances
        [InlineData(false, 0, false, 1, 0, 0)] // a count of 1 is never scaled in
        [InlineData(false, 0, false, 1, 2, 2)] // a count below MinInstances is raised to it
        public void CheckInstancingRules(bool manualMode, int manualInstances, bool isIncrement, int current, int minInstances, int expected)
        {
            RoleFixture.Start("rules");
            CSManageCommand.ManualMode = manualMode;
            CSManageCommand.ManualInstances = manualInstances;
            CSManageCommand.IsIncrement = isIncrement;
            CSManageCommand.CurrentInstanceCount = current;
            CSManageCommand.MinInstances = minInstances;
            CSManageCommand.MaxInstances = 4;
            CSManageCommand.IncrementStepValue = 2;
            CSManageCommand.DecrementStepValue = 3;

            Assert.Equal(expected, WorkerRole.CheckInstancingRules());
            Assert.Equal(expected, CSManageCommand.CommandToInstances);
        }

        /// <summary>
        /// Readings 3 minutes old fall in all three windows, 8 minutes old in the short and long
        /// ones, 15 minutes old in the long one only.
        /// </summary>
        [Theory]
        [InlineData(new double[] { 90.5 }, new double[] { 90.5 }, new double[0], EvaluationResult.Inc)]         // Inc, Inc
        [InlineData(new double[] { 90.5 }, new double[] { 10.5 }, new double[] { 50.5 }, EvaluationResult.Inc)]   // Inc, NoInd, NoInd
        [InlineData(new double[] { 70.5 }, new double[] { 0.5, 0.5, 0.5, 0.5 }, new double[] { 100.5 }, EvaluationResult.NoAction)] // Inc, Dec, NoInd
        [InlineData(new double[] { 30.5 }, new double[] { 0.5 }, new double[] { 100.5 }, EvaluationResult.Dec)]   // NoInd, Dec, NoInd
        [InlineData(new double[] { 50.5 }, new double[] { 50.5 }, new double[] { 50.5 }, EvaluationResult.NoAction)] // NoInd, NoInd, NoInd
        public void EvaluateSystemStatus(double[] fast, double[] shortOnly, double[] longOnly, EvaluationResult expected)
        {
            string sub = "rules" + Guid.NewGuid().ToString("N");
            RoleFixture.Start(sub);
            PutCounterSettings(sub);
            foreach (double reading in fast)
                RoleFixture.PutReading(sub, 3, reading);
            foreach (double reading in shortOnly)
                RoleFixture.PutReading(sub, 8, reading);
            foreach (double reading in longOnly)
                RoleFixture.PutReading(sub, 15, reading);
            WorkerRole.ConfigurationDataModel = RoleFixture.Row(sub);
            WorkerRole.TimeDefinitions = new TimeDefinitions { FastAttack = 5, ShortInterval = 10, LongInterval = 20, SpinUpDelay = 15 };

            Metric metric;
            Assert.Equal((int)expected, new Evaluation(true).EvaluateSystemStatus(out metric));
        }
    }
}
