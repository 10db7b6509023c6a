/*
 * Sets the instance count of the role named RoleName inside the shared ConfigXML text, then sends
 * the whole edited configuration to the management service for the chosen deployment slot.
 * ConfigXML is the static value that GetDeploymentCommand fills, so that command must run first
 * for this edit to start from the current configuration. Any exception is logged and swallowed, so
 * the caller gets no signal of failure.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Linq;
using Microsoft.Samples.WindowsAzure.ServiceManagement;

namespace InstanceControllerWorker.ManageCommands
{
    /// <summary>
    /// This command demonstrates how to obtain the existing service
    /// configuration, manipulate it using LINQ to XML, convert that updated
    /// service configuration into base-64, and call the <see
    /// cref="IServiceManagement"/> interface to change the service
    /// configuration.
    /// </summary>
    public class ChangeDeploymentConfigCommand : CSManageCommand
    {
        /// <summary>
        /// Role elements are looked up in this namespace. A document in another namespace matches
        /// no roles and is still sent, unchanged.
        /// </summary>
        internal const string NamespaceServiceConfiguration = "http://schemas.microsoft.com/ServiceHosting/2008/10/ServiceConfiguration";

        protected override void PerformOperation(IServiceManagement channel)
        {
            int newInstanceCount = CommandToInstances;
            WorkerRole.LogProcess("PerformOperation", "Setting new instance count to: " + newInstanceCount);
            try
            {
                var element = XElement.Parse(ConfigXML, LoadOptions.SetBaseUri);
                XNamespace xmlns = NamespaceServiceConfiguration;

                foreach (var e in element.Elements(xmlns + "Role"))
                {
                    string eRoleName = (string)e.Attribute("name");
                    // The name match ignores case and updates every matching role. A missing
                    // Instances element or count attribute throws, and the catch below handles it.
                    if (string.Compare(eRoleName, RoleName, true) == 0)
                        e.Element(xmlns + "Instances").Attribute("count").SetValue(newInstanceCount.ToString());

                }
                WorkerRole.LogProcess("ChangeDeploymentConfigCommand", "Creating: ChangeConfigurationInput");
                string xmlToSend = ServiceManagementHelper.EncodeToBase64String(element.ToString());
                ChangeConfigurationInput changeConfigurationInput =
                    new ChangeConfigurationInput { Configuration = xmlToSend };
                // The flag is copied only when true, so false leaves the input's default.
                if (TreatWarningsAsError)
                {
                    changeConfigurationInput.TreatWarningsAsError = TreatWarningsAsError;
                }
                Trace.WriteLine("Changing Instance Count", "Information");
                WorkerRole.LogProcess("ChangeDeploymentConfigCommand", "Execute:ChangeConfigurationBySlot " + SubscriptionId + " " + HostedServiceName + " " + DeploymentSlot);
                channel.ChangeConfigurationBySlot(SubscriptionId, HostedServiceName, DeploymentSlot, changeConfigurationInput);

            }
            catch (Exception e)
            {
                WorkerRole.LogProcess((e.InnerException ?? e).GetType().Name, e.Message);
            }

        }
    }
}
