/*
 * Keeps one in-memory copy of the PELBEVO_PROP table and answers string and blob lookups by key,
 * warehouse code and application from it. A LoadConfiguration overload must run first: it points
 * the shared adapter's select at the table, derives insert, update and delete commands from it and
 * fills the table. WriteValues later sends changes back through those same commands. Lookups match
 * either the given warehouse code or a '*' row. The second getBlobValue overload skips the cache
 * and queries the database directly.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace BelvaTro.Common.Data
{
#region ClassDBProperties
/// <summary>
/// Process-wide cache of PELBEVO_PROP rows, created eagerly and reached only through GetInstance.
/// </summary>
public class DBProperties :  IDisposable
{
	/// <summary>
	/// Filled by LoadConfiguration and read by every cached lookup; it is also exposed as
	/// GetDataTable, so edits made there are what the parameterless WriteValues sends.
	/// </summary>
	private DataTable SettingDT{
		get;
		set;
	}
	private SqlDataAdapter SettingDA{
		get;
		set;
	}
	/// <summary>
	/// Serialises the two LoadConfiguration overloads; lookups and WriteValues do not take it.
	/// </summary>
	private object LockObject = new Object();

	#region SingletonCode

	private static readonly DBProperties singleton = new DBProperties();

	#endregion	
	/// <summary>
	/// Set only by the string overload, so Dispose releases that connection and never one passed in
	/// by a caller.
	/// </summary>
	private SqlConnection connection = null;
	private DBProperties()
	{
		SettingDA = new SqlDataAdapter();
		SettingDT = new DataTable();
		

		SettingDA.SelectCommand = new SqlCommand();
	}

	public static DBProperties GetInstance()
	{
		return singleton;
	}
	
	public void LoadConfiguration(string connectionString)
	{
		lock (LockObject){
			connection = new SqlConnection( connectionString);
			connection.Open();

			SettingDA.SelectCommand.Connection = connection;
			SettingDA.SelectCommand.CommandText = @"SELECT * FROM [PELBEVO_PROP]";
			
			// The builder reads the select's schema, so CommandText and Connection must be set
			// before the three Get calls.
			SqlCommandBuilder cmdb = new SqlCommandBuilder(SettingDA);
			SettingDA.InsertCommand = cmdb.GetInsertCommand();
			SettingDA.UpdateCommand = cmdb.GetUpdateCommand();
			SettingDA.DeleteCommand = cmdb.GetDeleteCommand();

			SettingDA.Fill(SettingDT);
			// The key is set after the first fill; a later load fills the same table, and rows
			// whose ID already exists are refreshed instead of added twice.
			SettingDT.PrimaryKey = new DataColumn[] { SettingDT.Columns["ID"] };
			
			connection.Close();
		}
	}
	
	public void LoadConfiguration(SqlConnection connection)
	{
		lock (LockObject){
			SettingDA.SelectCommand.Connection = connection;
			SettingDA.SelectCommand.CommandText = @"SELECT * FROM [PELBEVO_PROP]";

			SqlCommandBuilder cmdb = new SqlCommandBuilder(SettingDA);
			SettingDA.InsertCommand = cmdb.GetInsertCommand();
			SettingDA.UpdateCommand = cmdb.GetUpdateCommand();
			SettingDA.DeleteCommand = cmdb.GetDeleteCommand();

			SettingDA.Fill(SettingDT);
			SettingDT.PrimaryKey = new DataColumn[] { SettingDT.Columns["ID"] };
		}
	}

	private static string EscapeFilter(string value)
	{
		// Doubles single quotes so a value such as O'Neil stays one literal in the DataTable
		// filter expression.
		return value == null ? null : value.Replace("'", "''");
	}
	
	public string GetStringValue(string WhsCode, string chiave, string applicationName)
	{
		string ret = "";
		DataRow[] rows = SettingDT.Select(" CHIAVE = '" + EscapeFilter(chiave) +  "' AND ( WhsCode = '" + EscapeFilter(WhsCode) + "' OR WhsCode ='*') AND Application = '" + EscapeFilter(applicationName) + @"'", "WhsCode");
		
		// Every matching row overwrites ret, so the Valore of the last row in WhsCode sort order
		// is returned; with no match the result stays an empty string.
		if (rows.Length > 0)
		{
			for (int i=0; i <rows.Length; i++)
			{
				if (rows[i]["WhsCode"].ToString().Trim() == "*" && ret == "")
				{
					ret = rows[i]["Valore"].ToString();
				}
				else
				{
					ret = rows[i]["Valore"].ToString();
				}
			}
		}
		
		return ret;
	}

	public string GetStringValue(string WhsCode, string chiave, string applicationName, string DefValue)
	{
		string ret = GetStringValue(WhsCode, chiave, applicationName);

		// A stored empty Valore cannot be told from a missing key, so both give DefValue.
		if (ret == "") ret = DefValue;
		
		return ret;
	}
	
	public byte[] getBlobValue(string WhsCode, string chiave, string applicationName)
	{
		byte[] ret = null;
		
		DataRow[] rows = SettingDT.Select(" CHIAVE = '" + EscapeFilter(chiave) + "' AND ( WhsCode = '" + EscapeFilter(WhsCode) + "' OR WhsCode ='*') AND Application = '" + EscapeFilter(applicationName) + @"'", "WhsCode");

		// A matching row whose ValoreBlob is DBNull makes the byte[] cast throw
		// InvalidCastException; with no match the result is null.
		if (rows.Length > 0)
		{
			for (int i=0; i <rows.Length; i++)
			{
				if (rows[i]["WhsCode"].ToString().Trim() == "*" && ret == null)
				{
					ret = (byte[])rows[i]["ValoreBlob"];
				}
				else
				{
					ret =  (byte[])rows[i]["ValoreBlob"];
				}
			}
		}
		return ret;

	}
	
	public byte[] getBlobValue(string whsCode, string chiave, string application, ref Database db)
	{
		byte[] ret = null;
		
		string sql = @" SELECT ValoreBlob 
                          FROM PELBEVO_PROP WITH (NOLOCK)
                          WHERE Chiave = @Chiave AND (WhsCode = @WhsCode OR WhsCode = '*') AND Application = @Application 
                          ORDER BY WhsCode DESC ";

		using( SqlCommand cmd = new SqlCommand( sql ) )
		{
		
			cmd.Parameters.AddWithValue( "@Chiave", chiave );
			cmd.Parameters.AddWithValue( "@WhsCode", whsCode );
			cmd.Parameters.AddWithValue( "@Application", application );

			using( IDataReader dr = db.ExecuteReader( cmd ) )
			{
				// Only the first row in descending WhsCode order is read; a NULL ValoreBlob gives null.
				if (dr.Read()) ret = dr["ValoreBlob"] as byte[];
			}
		}
		
		return ret;

	}
	
	public DataTable GetDataTable{
		get{return SettingDT;}
	}
	
	public void WriteValues(DataTable settings)
	{
		// Uses the commands built in LoadConfiguration, so it needs a prior load; Update opens a
		// closed connection itself.
		SettingDA.Update(settings);
	}
	
	public void WriteValues()
	{
		SettingDA.Update(SettingDT);
	}

	public void Dispose()
	{
		if (connection != null)
			connection.Dispose();
	}
}
#endregion

public class DALBase
{
	#region ClassBase
	public DALBase()
	{
	}
	#endregion

}
}
