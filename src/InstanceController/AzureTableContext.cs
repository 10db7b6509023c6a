using System;
using System.Diagnostics;
using Microsoft.Azure.Cosmos.Table;

namespace InstanceController
{
    /// <summary>
    /// The connection string and table name of one DAL. Each DAL's AzureTableInitialization derives
    /// from it with its own type, so each keeps its own values.
    /// </summary>
    public abstract class AzureTableContext<TDal>
    {
        public static string ConnectionString { get; set; }
        public static string TableName { get; set; }

        /// <summary>
        /// The DAL's table, at the connection string it holds now.
        /// </summary>
        public static CloudTable Table
        {
            get { return GetTable(ConnectionString, TableName); }
        }

        public static void SetAzureTableContextDefaults(string connectionString, string tableName)
        {
            ConnectionString = connectionString;
            TableName = tableName;
        }

        /// <summary>
        /// Creates the table when it is missing. False when the table service can't be reached or
        /// refuses it.
        /// </summary>
        public static bool InitializeTables(string connectionString, string tableName)
        {
            try
            {
                GetTable(connectionString, tableName).CreateIfNotExists();
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("Unable to initialize table {0}: {1}", tableName, e.Message));
                return false;
            }
        }

        private static CloudTable GetTable(string connectionString, string tableName)
        {
            return CloudStorageAccount.Parse(connectionString).CreateCloudTableClient().GetTableReference(tableName);
        }
    }
}
