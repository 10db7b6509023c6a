// Stand-in for Microsoft.WindowsAzure.ServiceRuntime.RoleEnvironmentChange of the Windows Azure SDK,
// which can't be had here.
namespace Microsoft.WindowsAzure.ServiceRuntime
{
    /// <summary>
    /// One change of the role's environment.
    /// </summary>
    public abstract class RoleEnvironmentChange
    {
    }
}
