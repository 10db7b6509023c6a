namespace InstanceController.ConfigurationDAL
{
    /// <summary>
    /// The table of the configuration rows.
    /// </summary>
    public class AzureTableInitialization : AzureTableContext<AzureTableInitialization>
    {
    }
}
