// Stand-in for the Windows Azure Service Management API contract
// (Microsoft.Samples.WindowsAzure.ServiceManagement), which can't be had here: the calls the
// commands make. ServiceManagementChannel serves them from a folder.
namespace Microsoft.Samples.WindowsAzure.ServiceManagement
{
    public interface IServiceManagement
    {
        Deployment GetDeploymentBySlot(string subscriptionId, string serviceName, string deploymentSlot);

        void ChangeConfigurationBySlot(string subscriptionId, string serviceName, string deploymentSlot, ChangeConfigurationInput input);

        Operation GetOperationStatus(string subscriptionId, string operationTrackingId);
    }
}
