// Stand-in for the Service Management API's ChangeConfigurationInput, which can't be had here.
namespace Microsoft.Samples.WindowsAzure.ServiceManagement
{
    public class ChangeConfigurationInput
    {
        /// <summary>
        /// The new service configuration, base-64 encoded.
        /// </summary>
        public string Configuration { get; set; }

        public bool? TreatWarningsAsError { get; set; }
    }
}
