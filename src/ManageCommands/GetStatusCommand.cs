/*
 * Asks the service management channel for the deployment in the configured hosted service and
 * slot, tracing the request first.
 */
using Microsoft.Samples.WindowsAzure.ServiceManagement;
using System.Diagnostics;
using System.ServiceModel;
using InstanceControllerWorker.ManageCommands;
using Microsoft.WindowsAzure;

namespace InstanceControllerWorker.ManageCommands
{
    public class GetStatusCommand : CSManageCommand
    {
        protected override void PerformOperation(IServiceManagement channel)
        {
            Trace.WriteLine("Getting Status", "Information");
            // Subscription, service name and slot come from the base command.
            channel.GetDeploymentBySlot(SubscriptionId, HostedServiceName, DeploymentSlot);
        }
    }
}
