// Stand-in for Microsoft.WindowsAzure.ServiceRuntime.RoleEnvironmentChangedEventArgs of the Windows
// Azure SDK, which can't be had here.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.WindowsAzure.ServiceRuntime
{
    /// <summary>
    /// The changes that RoleEnvironment.Changed reports.
    /// </summary>
    public class RoleEnvironmentChangedEventArgs : EventArgs
    {
        public RoleEnvironmentChangedEventArgs(ReadOnlyCollection<RoleEnvironmentChange> changes)
        {
            Changes = changes;
        }

        public ReadOnlyCollection<RoleEnvironmentChange> Changes { get; private set; }
    }
}
