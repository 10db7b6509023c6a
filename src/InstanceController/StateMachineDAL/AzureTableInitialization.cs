namespace InstanceController.StateMachineDAL
{
    /// <summary>
    /// The table of the state and log rows.
    /// </summary>
    public class AzureTableInitialization : AzureTableContext<AzureTableInitialization>
    {
    }
}
