/*
 * Checks the worker's start-up and main loop: OnStart creating its four tables and throwing when
 * the table endpoint can't be reached, the loop retrying until an active configuration row exists,
 * the loop following a changed subscription key in the service configuration, a settings parse
 * failure, and the filters of the counter query. The loop tests run WorkerRole.Run on a background
 * thread through WhileRunning and poll the state rows with WaitFor.
 */
using System;
using System.IO;
using System.Linq;
using InstanceController.WADPerformanceCountersDAL;
using Microsoft.Azure.Cosmos.Table;
using Microsoft.WindowsAzure.StorageClient;
using Xunit;

namespace InstanceControllerWorker.Tests
{
    [Collection("Role")]
    public class StartAndLoopTests
    {
        [Fact]
        public void OnStartCreatesTheFourTablesAndFailsWithoutTableService()
        {
            string[] tables = { "ConfigurationDALTableName", "CounterSettingsTableName", "StateMachineTableName", "WADPerformanceCountersDALTableName" };
            // Deleting first means the Exists checks below can only pass if OnStart created each
            // table.
            foreach (var table in tables)
                RoleFixture.Table(table).DeleteIfExists();

            RoleFixture.Start("start");
            Assert.All(tables, table => Assert.True(RoleFixture.Table(table).Exists()));

            string key = CloudStorageAccount.DevelopmentStorageAccount.Credentials.Key;
            // The account and key stay the development ones and only the table endpoint changes,
            // so the throw comes from reaching the table service.
            Assert.Throws<StorageClientException>(() => RoleFixture.Start("nostorage",
                "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=" + key + ";TableEndpoint=http://127.0.0.1:1/devstoreaccount1"));
        }

        [Fact]
        public void RunRetriesAMissingRowAndPicksItUpOnceActive()
        {
            string sub = "loop" + Guid.NewGuid().ToString("N");
            // Taken before Start; Log keeps only row keys at or above these ticks, so rows left in
            // the shared partition by earlier tests are skipped.
            DateTime since = DateTime.UtcNow;
            RoleFixture.Start(sub);
            RoleFixture.WhileRunning(() =>
            {
                // No row exists for sub yet, so each pass logs under "__DataLog" with no
                // subscription prefix; more than two such rows show the loop retries.
                Assert.True(RoleFixture.WaitFor(() => RoleFixture.Log("__DataLog", since).Count(row => row.ActionResult == "Configured:false Execute:GetConfigurationSetting") > 2));

                var row = RoleFixture.Row(sub);
                // An inactive row lets passes run under sub's partition but must never produce
                // Configured:true.
                row.IsActive = false;
                RoleFixture.Put("ConfigurationDALTableName", row);
                Assert.True(RoleFixture.WaitFor(() => RoleFixture.Log(sub + "__DataLog").Count(log => log.ActionResult == "Sleep 1000") > 1));
                Assert.False(RoleFixture.Logged(sub + "__DataLog", "Configured:true"));

                row.IsActive = true;
                RoleFixture.Put("ConfigurationDALTableName", row);
                Assert.True(RoleFixture.WaitFor(() => RoleFixture.Logged(sub + "__DataLog", "Configured:true Execute:GetConfigurationSetting")));
            });
        }

        [Fact]
        public void ChangedConfigurationKeysArePickedUpWhileRunning()
        {
            string sub = "live" + Guid.NewGuid().ToString("N"), next = sub + "next";
            string path = RoleFixture.Start(sub);
            RoleFixture.Put("ConfigurationDALTableName", RoleFixture.Row(sub));
            RoleFixture.WhileRunning(() =>
            {
                Assert.True(RoleFixture.WaitFor(() => RoleFixture.Logged(sub + "__DataLog", "Configured:true")));

                // Order matters: the row for next exists before the file names it, and the old row
                // is deleted with ETag "*" so the delete needs no matching version; after that,
                // Configured:true for next can only come from reading the changed file.
                RoleFixture.Put("ConfigurationDALTableName", RoleFixture.Row(next));
                File.WriteAllText(path, File.ReadAllText(path).Replace("\"" + sub + "\"", "\"" + next + "\""));
                var old = RoleFixture.Row(sub);
                old.ETag = "*";
                RoleFixture.Table("ConfigurationDALTableName").Execute(TableOperation.Delete(old));

                Assert.True(RoleFixture.WaitFor(() => RoleFixture.Logged(next + "__DataLog", "Configured:true")));
            });
        }

        [Fact]
        public void SetValueThrowsOnANonNumericInstanceCount()
        {
            // A non-numeric value for an instance count throws instead of being stored.
            Assert.Throws<FormatException>(() => new ApplicationSettings().SetValue("MaxInstances", "x"));
        }

        [Fact]
        public void RetrievePerformanceCounterValuesKeepsTheRoleCounterAndWindow()
        {
            RoleFixture.Start("window");
            string deployment = Guid.NewGuid().ToString("N");
            // With a 5-minute window, readings 2 and 4 minutes old are kept; 6 minutes old is
            // outside it, and -1 puts a reading a minute in the future, which is dropped as well.
            RoleFixture.PutReading(deployment, 2, 40.5);
            RoleFixture.PutReading(deployment, 4, 50.5);
            RoleFixture.PutReading(deployment, 6, 1);
            RoleFixture.PutReading(deployment, -1, 2);
            // These readings differ from the kept ones only in role, counter name or deployment
            // id, so each one tests a single filter.
            RoleFixture.PutReading(deployment, 2, 3, "OtherRole");
            RoleFixture.PutReading(deployment, 2, 4, RoleFixture.RoleName, "\\Memory\\Available MBytes");
            RoleFixture.PutReading("other" + deployment, 2, 5);

            var values = WADPerformanceCountersDataMethods.RetrievePerformanceCounterValues(deployment, RoleFixture.RoleName, DateTime.Now, RoleFixture.Processor, 5);

            // Sorted before comparing, so the order the query returns rows in doesn't matter.
            Assert.Equal(new[] { 40.5, 50.5 }, values.Select(v => v.CounterValue).OrderBy(v => v));
        }
    }
}
