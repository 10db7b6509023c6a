/*
 * Fetches the deployment for the configured slot and stores its decoded configuration text in the
 * static ConfigXML, which ChangeDeploymentConfigCommand later edits. It then parses the instance
 * count of the role named RoleName into the static CurrentInstanceCount. Failures are logged and
 * not rethrown.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Samples.WindowsAzure.ServiceManagement;
using System.Configuration;


namespace InstanceControllerWorker.ManageCommands
{
    public class GetDeploymentCommand : CSManageCommand
    {
        internal const string NamespaceServiceConfiguration = "http://schemas.microsoft.com/ServiceHosting/2008/10/ServiceConfiguration";

        protected override void PerformOperation(IServiceManagement channel)
        {
            try
            {
                // ConfigXML is cleared first, so a failed fetch leaves null rather than a stale
                // document from an earlier run.
                CSManageCommand.ConfigXML = null;
                Trace.WriteLine("Getting Deployment", "Information");
                WorkerRole.LogProcess("GetDeploymentCommand", CSManageCommand.SubscriptionId + " " + CSManageCommand.HostedServiceName + " " + CSManageCommand.DeploymentSlot);
                Deployment deployment = channel.GetDeploymentBySlot(SubscriptionId, HostedServiceName, DeploymentSlot);
                // The service returns the configuration base-64 encoded, so it is decoded back to
                // XML text before parsing.
                CSManageCommand.ConfigXML = ServiceManagementHelper.DecodeFromBase64String(deployment.Configuration);
                WorkerRole.LogProcess("GetDeploymentCommand", "ConfigXML file length: " + CSManageCommand.ConfigXML.Length);
                var element = XElement.Parse(ConfigXML, LoadOptions.SetBaseUri);
                XNamespace xmlns = NamespaceServiceConfiguration;
                // This yields null when no role name matches, ignoring case. int.Parse then
                // throws, the catch logs it, and CurrentInstanceCount keeps its earlier value.
                string instCount = (from c in element.Elements(xmlns + "Role")
                                    where string.Compare(c.Attribute("name").Value, RoleName, true) == 0
                                    select c.Element(xmlns + "Instances").Attribute("count").Value).FirstOrDefault();
                CSManageCommand.CurrentInstanceCount = int.Parse(instCount);
                WorkerRole.LogProcess("GetDeploymentCommand", "Current instance count: " + CSManageCommand.CurrentInstanceCount);
            }
            catch (Exception e)
            {
                WorkerRole.LogProcess((e.InnerException ?? e).GetType().Name, e.Message);
            }

        }
    }
}
