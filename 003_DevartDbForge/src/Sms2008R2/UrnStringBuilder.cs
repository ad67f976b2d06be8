/*
 * Builds SQL Server management URN strings; only the database form is implemented, with names
 * quoted by doubling apostrophes.
 */
using System;
using System.Linq;
using System.Text;
using Devart.DbForge.SqlServer.AddIn;

namespace Devart.DbForge.Sms2008R2
{
    class UrnStringBuilder : IUrnStringBuilder
    {
        public string BuildDatabaseUrn(string serverName, string databaseName)
        {
            return
                string.Format(
                    "Server[@Name='{0}']/Database[@Name='{1}']", 
                    EscapeName(serverName), 
                    EscapeName(databaseName));
        }

        public string BuildTableUrn(string serverName, string databaseName, string tableName)
        {
            // Always throws NotSupportedException.
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Doubles each apostrophe so the name fits inside a single-quoted attribute, so O'Brien
        /// becomes O''Brien. A null value throws when enumerated.
        /// </summary>
        private static string EscapeName(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                sb.Append(c);
                if ('\'' == c)
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
