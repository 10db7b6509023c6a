// Stand-in for Microsoft.WindowsAzure.ServiceRuntime.RoleEntryPoint of the Windows Azure SDK, which
// can't be had here: the base class that the role host (stubs/RoleHost) starts.
using System.Threading;

namespace Microsoft.WindowsAzure.ServiceRuntime
{
    /// <summary>
    /// The host calls OnStart and, when it returns true, Run.
    /// </summary>
    public abstract class RoleEntryPoint
    {
        public virtual bool OnStart()
        {
            return true;
        }

        public virtual void Run()
        {
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
