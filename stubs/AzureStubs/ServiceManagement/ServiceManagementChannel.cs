// Stand-in for the Windows Azure Service Management service, which can't be had here. It keeps each
// deployment's service configuration as the file <folder>/<subscriptionId>/<serviceName>/<slot>.cscfg
// and each operation as <folder>/<subscriptionId>/operations/<id>, holding its status. Any
// certificate is accepted: sign-in is not rebuilt.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;

namespace Microsoft.Samples.WindowsAzure.ServiceManagement
{
    public class ServiceManagementChannel : IServiceManagement
    {
        private readonly string _folder;

        public ServiceManagementChannel(string folder, X509Certificate2 certificate)
        {
            _folder = folder;
        }

        /// <summary>
        /// The tracking id of the last asynchronous operation started on this channel, else null.
        /// </summary>
        public string OperationTrackingId { get; private set; }

        public Deployment GetDeploymentBySlot(string subscriptionId, string serviceName, string deploymentSlot)
        {
            string path = DeploymentPath(subscriptionId, serviceName, deploymentSlot);
            return new Deployment { Configuration = ServiceManagementHelper.EncodeToBase64String(File.ReadAllText(path)) };
        }

        public void ChangeConfigurationBySlot(string subscriptionId, string serviceName, string deploymentSlot, ChangeConfigurationInput input)
        {
            string path = DeploymentPath(subscriptionId, serviceName, deploymentSlot);
            File.WriteAllText(path, ServiceManagementHelper.DecodeFromBase64String(input.Configuration));

            string id = Guid.NewGuid().ToString("N");
            string operations = Path.Combine(_folder, subscriptionId, "operations");
            Directory.CreateDirectory(operations);
            File.WriteAllText(Path.Combine(operations, id), "Succeeded");
            OperationTrackingId = id;
        }

        public Operation GetOperationStatus(string subscriptionId, string operationTrackingId)
        {
            string path = Path.Combine(_folder, subscriptionId, "operations", operationTrackingId ?? string.Empty);
            if (!File.Exists(path))
                throw new CommunicationException("ResourceNotFound: no operation " + operationTrackingId);
            return new Operation { Status = File.ReadAllText(path) };
        }

        private string DeploymentPath(string subscriptionId, string serviceName, string deploymentSlot)
        {
            string path = Path.Combine(_folder, subscriptionId, serviceName, deploymentSlot + ".cscfg");
            if (!File.Exists(path))
                throw new CommunicationException("ResourceNotFound: no deployment in slot " + deploymentSlot + " of " + serviceName);
            return path;
        }
    }
}
