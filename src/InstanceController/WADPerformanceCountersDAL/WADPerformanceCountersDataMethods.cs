/*
 * Fetches a role's readings of one counter over a time window from the Windows Azure Diagnostics
 * table, joining conditions on DeploymentId, Role, CounterName and two on EventTickCount into one
 * filter that the service applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Azure.Cosmos.Table;

namespace InstanceController.WADPerformanceCountersDAL
{
    public static class WADPerformanceCountersDataMethods
    {
        /// <summary>
        /// The readings of the counter for the deployment's role whose EventTickCount lies from
        /// windowMinutes before end to end, end taken as UTC.
        /// </summary>
        public static List<WADPerformanceCountersDataModel> RetrievePerformanceCounterValues(string deploymentId, string roleName, DateTime end, string counterName, double windowMinutes)
        {
            // EventTickCount holds UTC ticks, so end is converted; an end of Unspecified kind is
            // taken as local time.
            DateTime endUtc = end.ToUniversalTime();
            // Aggregate joins the conditions left to right with And; with end 12:10 and
            // windowMinutes 5 the range is 12:05 to 12:10, both ends included.
            string filter = new[]
            {
                TableQuery.GenerateFilterCondition("DeploymentId", QueryComparisons.Equal, deploymentId),
                TableQuery.GenerateFilterCondition("Role", QueryComparisons.Equal, roleName),
                TableQuery.GenerateFilterCondition("CounterName", QueryComparisons.Equal, counterName),
                TableQuery.GenerateFilterConditionForLong("EventTickCount", QueryComparisons.GreaterThanOrEqual, endUtc.AddMinutes(-windowMinutes).Ticks),
                TableQuery.GenerateFilterConditionForLong("EventTickCount", QueryComparisons.LessThanOrEqual, endUtc.Ticks)
            }.Aggregate((left, right) => TableQuery.CombineFilters(left, TableOperators.And, right));

            // ToList reads every page of matches; the filter names no PartitionKey, so the service
            // scans the table.
            return AzureTableInitialization.Table.ExecuteQuery(new TableQuery<WADPerformanceCountersDataModel>().Where(filter)).ToList();
        }
    }
}
