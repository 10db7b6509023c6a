// Stand-in for the Service Management API's Operation, which can't be had here.
namespace Microsoft.Samples.WindowsAzure.ServiceManagement
{
    /// <summary>
    /// The state of an asynchronous operation.
    /// </summary>
    public class Operation
    {
        public string Status { get; set; }

        public string Error { get; set; }
    }
}
