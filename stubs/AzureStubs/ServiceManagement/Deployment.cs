// Stand-in for the Service Management API's Deployment, which can't be had here.
namespace Microsoft.Samples.WindowsAzure.ServiceManagement
{
    public class Deployment
    {
        /// <summary>
        /// The deployment's service configuration, base-64 encoded.
        /// </summary>
        public string Configuration { get; set; }
    }
}
