// Stand-in for the Service Management API's ServiceManagementHelper, which can't be had here.
using System;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Microsoft.Samples.WindowsAzure.ServiceManagement
{
    public static class ServiceManagementHelper
    {
        public static string EncodeToBase64String(string original)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(original));
        }

        public static string DecodeFromBase64String(string original)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(original));
        }

        /// <summary>
        /// Opens a channel to the management service, here the folder named by the app setting
        /// ServiceManagementFolder.
        /// </summary>
        public static ServiceManagementChannel CreateServiceManagementChannel(X509Certificate2 certificate)
        {
            return new ServiceManagementChannel(ConfigurationManager.AppSettings["ServiceManagementFolder"], certificate);
        }
    }
}
