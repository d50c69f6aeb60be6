/*
 * Base class for business-logic objects. It holds the plugin context, a DbConnection and an
 * Enterprise Library Database supplied from outside, the language code, and validation errors that
 * subclasses collect.
 */
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using BelvaTro.Plugins;

 using BelvaTro.Common.Logging;
using BelvaTro.Common.Data;

namespace BelvaTro.Common.Business
{
    public class BaseBL
    {
        public IContext Context
        {
            get;
            set;
        }

        protected DbConnection connection;

        public Database Database { get { return database; } set { database = value; } }
        protected Database database;

        protected List<ValidationError> ValidationErrors = new List<ValidationError>();

        /// <summary>
        /// Returns the live list, not a copy, so callers see later additions and can modify it.
        /// </summary>
        public List<ValidationError> GetLastValidationErrors()
        {
            return ValidationErrors;
        }

        /// <summary>
        /// Filled by BLManager.GetBusinessManager from its Lingua property.
        /// </summary>
        public int lingua;

        public void SetConnection(DbConnection connection)
        {
            this.connection = connection;
        }

        public void SetDatabase(Database database)
        {
            this.database = database;
        }

        /// <summary>
        /// The stored connection is cast to SqlConnection, so any other DbConnection type throws
        /// InvalidCastException, while null yields a command with no connection.
        /// </summary>
        protected DbCommand GetDbCommand(string cmd)
        {
            return new System.Data.SqlClient.SqlCommand(cmd, (System.Data.SqlClient.SqlConnection)connection);
        }

        protected DbCommand GetDbCommand(string cmd, DbConnection connection)
        {
            return new System.Data.SqlClient.SqlCommand(cmd, (System.Data.SqlClient.SqlConnection)connection);
        }
    }
}
