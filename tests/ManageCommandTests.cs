/*
 * Drives the worker's manual mode and its management commands against the fixture's deployment
 * files and Azurite tables, then checks the role's instance count and the state rows. The first
 * two tests run the role loop on a background thread through WhileRunning and poll with WaitFor.
 * The third sets the static fields of CSManageCommand itself and runs status, deployment, change
 * and result commands in that order, so the change has a deployment to work on and the result has
 * an operation to look up.
 */
using System;
using InstanceController.ConfigurationDAL;
using InstanceControllerWorker.ManageCommands;
using Xunit;

namespace InstanceControllerWorker.Tests
{
    [Collection("Role")]
    public class ManageCommandTests
    {
        /// <summary>
        /// Starts the role in manual mode for 3 instances of a deployment of 2.
        /// </summary>
        private static ConfigurationDataModel StartManualMode(string sub, string thumbprint)
        {
            RoleFixture.Start(sub);
            RoleFixture.WriteDeployment(sub, 2);
            var row = RoleFixture.Row(sub);
            row.ManualMode = true;
            // Three lies between the MinInstances of 2 and MaxInstances of 4 that Row sets, so the
            // worker is expected to apply it; the row is returned so a test can change it and put
            // it again.
            row.ManualInstances = 3;
            row.CertificateThumbPrint = thumbprint;
            RoleFixture.Put("ConfigurationDALTableName", row);
            return row;
        }

        [Fact]
        public void ManualModeSetsTheRoleCountAndAbortsOutOfRange()
        {
            string sub = "manual" + Guid.NewGuid().ToString("N");
            var row = StartManualMode(sub, RoleFixture.Thumbprint);
            RoleFixture.WhileRunning(() =>
            {
                Assert.True(RoleFixture.WaitFor(() => RoleFixture.InstanceCount(sub) == 3));
                // Only the named role changes; the other role in the same deployment file keeps
                // its single instance.
                Assert.Equal(1, RoleFixture.InstanceCount(sub, "OtherRole"));
                Assert.True(RoleFixture.WaitFor(() => RoleFixture.Log(sub + "__Manual").Count == 1));

                // Five is above MaxInstances 4, so the command is aborted and the count stays at
                // 3, as in the manual case of CheckInstancingRules that returns 0.
                row.ManualInstances = 5;
                RoleFixture.Put("ConfigurationDALTableName", row);
                Assert.True(RoleFixture.WaitFor(() => RoleFixture.Logged(sub + "__DataLog", "Command Was Aborted: no changes")));
                Assert.Equal(3, RoleFixture.InstanceCount(sub));
            });
        }

        [Fact]
        public void NoChangeWithoutTheCertificateInTheStore()
        {
            string sub = "nocert" + Guid.NewGuid().ToString("N");
            // A thumbprint other than the fixture's, so no certificate in CurrentUser/My matches
            // it.
            StartManualMode(sub, new string('0', 40));
            RoleFixture.WhileRunning(() =>
            {
                Assert.True(RoleFixture.WaitFor(() => RoleFixture.Logged(sub + "__DataLog", "Not run: no certificate")));
                // More than one pass shows the loop keeps running after the failed check while the
                // deployment stays at 2.
                Assert.True(RoleFixture.WaitFor(() => RoleFixture.Log(sub + "__DataLog").FindAll(log => log.ActionResult == "Sleep 1000").Count > 1));
                Assert.Equal(2, RoleFixture.InstanceCount(sub));
            });
        }

        [Fact]
        public void StatusAndOperationResultAreTracedAndFailuresLogged()
        {
            string sub = "status" + Guid.NewGuid().ToString("N");
            RoleFixture.Start(sub);
            RoleFixture.WriteDeployment(sub, 2);
            // The later assertions read failures from sub + "__DataLog", the partition of this
            // configuration row.
            WorkerRole.ConfigurationDataModel = new ConfigurationDataModel(sub, RoleFixture.RoleName) { SubscriptionID = sub };
            CSManageCommand.SubscriptionId = sub;
            CSManageCommand.HostedServiceName = RoleFixture.Service;
            CSManageCommand.RoleName = RoleFixture.RoleName;
            CSManageCommand.DeploymentSlot = "Production";
            CSManageCommand.CertificateThumbprint = RoleFixture.Thumbprint;
            CSManageCommand.ValidateCertificate();

            new GetStatusCommand().Run();
            Assert.Contains("Getting Status", RoleFixture.TraceText.ToString());
            // A successful status call only traces and writes no state row.
            Assert.Empty(RoleFixture.Log(sub + "__DataLog"));

            // No Staging deployment was written, so the status call fails and the failure is
            // logged.
            CSManageCommand.DeploymentSlot = "Staging";
            new GetStatusCommand().Run();
            Assert.True(RoleFixture.Logged(sub + "__DataLog", "ResourceNotFound"));

            CSManageCommand.DeploymentSlot = "Production";
            new GetDeploymentCommand().Run();
            CSManageCommand.CommandToInstances = 4;
            new ChangeDeploymentConfigCommand().Run();
            Assert.Equal(4, RoleFixture.InstanceCount(sub));
            new GetResultCommand().Run();
            Assert.Contains("Requested Status=Succeeded", RoleFixture.TraceText.ToString());

            // An id for which no operation exists gets its failure logged.
            CSManageCommand.OperationId = "unknown";
            new GetResultCommand().Run();
            Assert.True(RoleFixture.Logged(sub + "__DataLog", "no operation unknown"));
        }
    }
}
