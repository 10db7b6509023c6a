namespace InstanceController.WADPerformanceCountersDAL
{
    /// <summary>
    /// The table of the performance counter rows that Windows Azure Diagnostics writes.
    /// </summary>
    public class AzureTableInitialization : AzureTableContext<AzureTableInitialization>
    {
    }
}
