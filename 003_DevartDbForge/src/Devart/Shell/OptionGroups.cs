/*
 * String keys that name option groups for SQL Server schema and data comparison, synchronization,
 * data generation, profiling, script generation and query execution. Being const fields, their
 * values are compiled into every place that uses them.
 */
namespace Devart.Shell
{
    static class OptionGroups
    {
        public const string SqlSchemaComparison = "SqlServerSchemaComparison";
        public const string SqlDataComparison = "SqlServerDataComparison";
        public const string SqlDataSynchronization = "SqlServerDataSynchronization";
        public const string SqlDataGenerationSync = "SqlServerDataGenerationSync";
        public const string SqlSchemaSynchronization = "SqlServerSchemaSynchronization";
        public const string SqlSchemaCompareDocument = "SqlServerSchemaCompareDocument";
        public const string SqlDataCompareDocument = "SqlServerDataCompareDocument";
        /// <summary>
        /// Unlike most of the other keys, this value has no SqlServer prefix.
        /// </summary>
        public const string SqlServerProfiler = "SqlProfiler";
        public const string SqlServerGenerateScriptsWizard = "SqlServerGenerateScriptsWizard";
        public const string SqlServerOptions = "SqlServerOptions";
        public const string SqlServerQueryExecutionOptions = "SqlServerQueryExecution";
    }
}
