/*
 * Asks the service management channel for the status of the operation whose ID sits in the static
 * CSManageCommand.OperationId, then traces that status and any error.
 */
using Microsoft.Samples.WindowsAzure.ServiceManagement;
using System.Diagnostics;
using System.ServiceModel;
using InstanceControllerWorker.ManageCommands;


namespace InstanceControllerWorker.ManageCommands
{
    public class GetResultCommand : CSManageCommand
    {
        protected override void PerformOperation(IServiceManagement channel)
        {
            Trace.WriteLine("Getting Operation Status", "Information");

            Operation operation = channel.GetOperationStatus(SubscriptionId, CSManageCommand.OperationId);

            Trace.WriteLine(string.Format("Requested Status={0}", operation.Status), "Information");

            // The error is traced only when the service reports one.
            if (operation.Error != null)
            {
                Trace.WriteLine(operation.Error, "Information");
            }
        }
    }
}
