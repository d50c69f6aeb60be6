// Stand-in for Enterprise Library Data (Database, SqlDatabase): the members the project calls, over System.Data.SqlClient.
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
	/// <summary>
	/// Only SQL text commands and the execute overloads below exist. Enterprise Library's Database
	/// also offers stored-procedure commands and DataSet methods.
	/// </summary>
	public abstract class Database
	{
		private readonly DbProviderFactory factory;

		protected Database(string connectionString, DbProviderFactory dbProviderFactory)
		{
			if (string.IsNullOrEmpty(connectionString)) throw new ArgumentException("The connection string is empty.", nameof(connectionString));
			ConnectionString = connectionString;
			factory = dbProviderFactory;
		}

		public string ConnectionString { get; }

		public virtual string BuildParameterName(string name) => name;

		public virtual DbConnection CreateConnection()
		{
			DbConnection connection = factory.CreateConnection();
			connection.ConnectionString = ConnectionString;
			return connection;
		}

		public virtual DbCommand GetSqlStringCommand(string query)
		{
			if (string.IsNullOrEmpty(query)) throw new ArgumentException("The query is empty.", nameof(query));
			DbCommand command = factory.CreateCommand();
			command.CommandType = CommandType.Text;
			command.CommandText = query;
			return command;
		}

		public void AddInParameter(DbCommand command, string name, DbType dbType) => AddInParameter(command, name, dbType, null);

		public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
		{
			DbParameter parameter = command.CreateParameter();
			parameter.ParameterName = BuildParameterName(name);
			parameter.DbType = dbType;
			parameter.Direction = ParameterDirection.Input;
			parameter.Value = value ?? DBNull.Value;
			command.Parameters.Add(parameter);
		}

		public void SetParameterValue(DbCommand command, string name, object value)
		{
			command.Parameters[BuildParameterName(name)].Value = value ?? DBNull.Value;
		}

		// Without a transaction each call opens its own connection; a reader closes it when the reader is closed.
		public virtual IDataReader ExecuteReader(DbCommand command)
		{
			DbConnection connection = OpenConnection();
			try
			{
				command.Connection = connection;
				return command.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch
			{
				connection.Dispose();
				throw;
			}
		}

		public virtual IDataReader ExecuteReader(DbCommand command, DbTransaction transaction)
		{
			PrepareCommand(command, transaction);
			return command.ExecuteReader();
		}

		public IDataReader ExecuteReader(CommandType commandType, string commandText)
		{
			using (DbCommand command = CreateCommand(commandType, commandText))
				return ExecuteReader(command);
		}

		public virtual int ExecuteNonQuery(DbCommand command)
		{
			using (DbConnection connection = OpenConnection())
			{
				command.Connection = connection;
				return command.ExecuteNonQuery();
			}
		}

		public virtual int ExecuteNonQuery(DbCommand command, DbTransaction transaction)
		{
			PrepareCommand(command, transaction);
			return command.ExecuteNonQuery();
		}

		public int ExecuteNonQuery(CommandType commandType, string commandText)
		{
			using (DbCommand command = CreateCommand(commandType, commandText))
				return ExecuteNonQuery(command);
		}

		public virtual object ExecuteScalar(DbCommand command)
		{
			using (DbConnection connection = OpenConnection())
			{
				command.Connection = connection;
				return command.ExecuteScalar();
			}
		}

		public virtual object ExecuteScalar(DbCommand command, DbTransaction transaction)
		{
			PrepareCommand(command, transaction);
			return command.ExecuteScalar();
		}

		public object ExecuteScalar(CommandType commandType, string commandText)
		{
			using (DbCommand command = CreateCommand(commandType, commandText))
				return ExecuteScalar(command);
		}

		private DbConnection OpenConnection()
		{
			DbConnection connection = CreateConnection();
			try
			{
				connection.Open();
			}
			catch
			{
				connection.Dispose();
				throw;
			}
			return connection;
		}

		private static void PrepareCommand(DbCommand command, DbTransaction transaction)
		{
			if (transaction == null) throw new ArgumentNullException(nameof(transaction));
			command.Connection = transaction.Connection;
			command.Transaction = transaction;
		}

		private DbCommand CreateCommand(CommandType commandType, string commandText)
		{
			DbCommand command = factory.CreateCommand();
			command.CommandType = commandType;
			command.CommandText = commandText;
			return command;
		}
	}
}

namespace Microsoft.Practices.EnterpriseLibrary.Data.Sql
{
	public class SqlDatabase : Database
	{
		public SqlDatabase(string connectionString) : base(connectionString, SqlClientFactory.Instance) { }

		public override string BuildParameterName(string name) =>
			string.IsNullOrEmpty(name) || name[0] == '@' ? name : "@" + name;
	}
}
