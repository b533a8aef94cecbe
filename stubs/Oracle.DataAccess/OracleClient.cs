// Stand-in for ODP.NET (Oracle.DataAccess) and the Oracle server: only the members PersonData
// calls. Each call is handed on to MariaDB through MySqlConnector; the connection string's
// Data Source names the server and, as in Oracle, the user's schema is the database.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace Oracle.DataAccess.Client
{
	public enum OracleDbType { Int32, Varchar2 }

	public class OracleConnection
	{
		internal readonly MySqlConnection connection;

		public OracleConnection(string connectionString)
		{
			var oracle = new DbConnectionStringBuilder { ConnectionString = connectionString };
			connection = new MySqlConnection(new MySqlConnectionStringBuilder {
				Server = (string)oracle["Data Source"],
				UserID = (string)oracle["User Id"],
				Password = (string)oracle["Password"],
				Database = (string)oracle["User Id"] }.ConnectionString);
		}

		public void Open() { connection.Open(); }

		public void Close() { connection.Close(); }
	}

	public class OracleParameter
	{
		internal OracleDbType type;

		public object Value { get; set; }
	}

	public class OracleParameterCollection : List<OracleParameter>
	{
		public OracleParameter Add(string name, OracleDbType type)
		{
			var parameter = new OracleParameter { type = type };
			Add(parameter);
			return parameter;
		}

		public OracleParameter Add(string name, OracleDbType type, int size) { return Add(name, type); }
	}

	public class OracleCommand
	{
		// The .NET type each OracleDbType takes, in the enum's order.
		static readonly Type[] types = { typeof(int), typeof(string) };
		readonly string procedure;
		readonly OracleConnection connection;

		public OracleCommand(string procedure, OracleConnection connection)
		{
			this.procedure = procedure;
			this.connection = connection;
		}

		public CommandType CommandType { get; set; }

		public int ArrayBindCount { get; set; }

		public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

		/// <summary>
		/// Calls the procedure once per array element, parameters bound by position, and returns
		/// the sum of the rows that MariaDB reports.
		/// </summary>
		public int ExecuteNonQuery()
		{
			var names = new string[Parameters.Count];
			for (int j = 0; j < names.Length; j++)
				names[j] = "@p" + j;
			var command = new MySqlCommand("CALL " + procedure + "(" + string.Join(",", names) + ")", connection.connection);
			int rows = 0;
			for (int i = 0; i < ArrayBindCount; i++)
			{
				command.Parameters.Clear();
				for (int j = 0; j < names.Length; j++)
					command.Parameters.AddWithValue(names[j], Convert.ChangeType(((Array)Parameters[j].Value).GetValue(i), types[(int)Parameters[j].type]));
				rows += command.ExecuteNonQuery();
			}
			return rows;
		}
	}
}
