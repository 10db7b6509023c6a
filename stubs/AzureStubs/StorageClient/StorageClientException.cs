// Stand-in for Microsoft.WindowsAzure.StorageClient.StorageClientException of the old Windows Azure
// storage client, which is not served: the error WorkerRole.OnStart throws when a table can't be
// initialized.
using System;

namespace Microsoft.WindowsAzure.StorageClient
{
    public class StorageClientException : Exception
    {
        public StorageClientException()
            : base("A table of the worker could not be initialized.")
        {
        }
    }
}
