namespace InstanceController.RolesPerfMonDAL
{
    /// <summary>
    /// The table of the counter settings rows.
    /// </summary>
    public class AzureTableInitialization : AzureTableContext<AzureTableInitialization>
    {
    }
}
