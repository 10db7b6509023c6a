using System;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Samples.WindowsAzure.ServiceManagement;

namespace InstanceControllerWorker.ManageCommands
{
    /// <summary>
    /// Base of the commands sent to the Service Management API. WorkerRole sets the static state
    /// before each pass, and the commands read it and leave their results in it.
    /// </summary>
    public abstract class CSManageCommand
    {
        public static string SubscriptionId { get; set; }
        public static string HostedServiceName { get; set; }
        public static string RoleName { get; set; }
        public static string CertificateThumbprint { get; set; }
        public static string DeploymentSlot { get; set; }
        public static string DeploymentId { get; set; }
        public static int MaxInstances { get; set; }
        public static int MinInstances { get; set; }
        public static int IncrementStepValue { get; set; }
        public static int DecrementStepValue { get; set; }
        public static bool ManualMode { get; set; }
        public static int ManualInstances { get; set; }
        public static int CurrentInstanceCount { get; set; }
        public static bool IsIncrement { get; set; }
        public static bool TreatWarningsAsError { get; set; }
        public static bool CommandWasAborted { get; set; }
        public static string ConfigXML { get; set; }
        public static int CommandToInstances { get; set; }

        /// <summary>
        /// The tracking id of the last asynchronous operation a command started.
        /// </summary>
        public static string OperationId { get; set; }

        private static X509Certificate2 _certificate;

        /// <summary>
        /// Finds CertificateThumbprint in the CurrentUser/My store and keeps that certificate for
        /// the commands; none found keeps none, and the commands don't call the service.
        /// </summary>
        public static void ValidateCertificate()
        {
            _certificate = null;
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                var found = store.Certificates.Find(X509FindType.FindByThumbprint, CertificateThumbprint ?? string.Empty, false);
                if (found.Count > 0)
                    _certificate = found[0];
            }
        }

        /// <summary>
        /// Opens a channel to the management service with the certificate and performs the
        /// command. What the service throws is logged, not rethrown.
        /// </summary>
        public void Run()
        {
            if (_certificate == null)
            {
                WorkerRole.LogProcess(GetType().Name, "Not run: no certificate " + CertificateThumbprint + " in the CurrentUser/My store");
                return;
            }
            try
            {
                var channel = ServiceManagementHelper.CreateServiceManagementChannel(_certificate);
                PerformOperation(channel);
                if (channel.OperationTrackingId != null)
                    OperationId = channel.OperationTrackingId;
            }
            catch (Exception e)
            {
                WorkerRole.LogProcess((e.InnerException ?? e).GetType().Name, e.Message);
            }
        }

        protected abstract void PerformOperation(IServiceManagement channel);
    }
}
