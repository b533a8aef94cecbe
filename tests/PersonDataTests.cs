using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows.Forms;
using MySqlConnector;
using Xunit;

namespace MultipleInsertSample.Tests
{
	// Each test runs a job as a user does: the form as Main builds it, entries typed, a button clicked.
	public class PersonDataTests
	{
		const string NorthWind = "Server=127.0.0.1; User ID=root; Database=NorthWind";
		const string Oracle = "Server=127.0.0.1; User ID=person; Password=person; Database=person";
		static readonly string[] Entries = { "1", " AA ", "2", "BB", "3", "CC", "40000", "DD" };

		public PersonDataTests()
		{
			Rows(NorthWind, "TRUNCATE TABLE Person");
			Rows(Oracle, "TRUNCATE TABLE Person");
		}

		/// <summary>
		/// Types the entries into the form, clicks the button and returns the message it shows,
		/// closing the message box; null when none is shown.
		/// </summary>
		static string Click(string button, params string[] entries)
		{
			using (var form = new PersonData())
			using (var timer = new Timer { Interval = 100 })
			{
				form.Show();
				for (int i = 0; i < entries.Length; i++)
					form.Controls[(i % 2 == 0 ? "txtPersonId" : "txtPersonName") + (i / 2 + 1)].Text = entries[i];
				string shown = null;
				timer.Tick += (sender, e) => {
					foreach (Form box in Application.OpenForms.Cast<Form>().Where(open => open != form).ToList())
					{
						shown = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
						box.Close();
					}
				};
				timer.Start();
				((Button)form.Controls[button]).PerformClick();
				return shown;
			}
		}

		/// <summary>
		/// The connections open to the SQL Server stand-in.
		/// </summary>
		static int Sessions()
		{
			return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
				.Count(connection => connection.RemoteEndPoint.Port == 1433 && connection.State == TcpState.Established);
		}

		static string Rows(string database, string sql = "SELECT PersonId, PersonName FROM Person ORDER BY PersonId")
		{
			using (var connection = new MySqlConnection(database))
			{
				connection.Open();
				var rows = new List<string>();
				using (var reader = new MySqlCommand(sql, connection).ExecuteReader())
					while (reader.Read())
						rows.Add(reader[0] + " " + reader[1]);
				return string.Join(", ", rows);
			}
		}

		[Theory]
		[InlineData("btnInsertByJoiningQueries", NorthWind)]
		[InlineData("btnInsertByXMLInput", NorthWind)]
		[InlineData("btnOracleODPNET", Oracle)]
		public void InsertJobStoresTheFourTrimmedEntries(string button, string database)
		{
			Assert.Equal("Number of records affected : 4", Click(button, Entries));
			Assert.Equal("1 AA, 2 BB, 3 CC, 40000 DD", Rows(database));
		}

		[Fact]
		public void OracleJobRefusesNonNumericIdBeforeWriting()
		{
			Assert.Throws<FormatException>(() => Click("btnOracleODPNET", "x"));
			Assert.Equal("", Rows(Oracle));
		}

		[Theory]
		[InlineData("btnInsertByJoiningQueries", "x", 2, "Incorrect integer value: 'x'")]
		[InlineData("btnInsertByXMLInput", "1", 101, "Data too long for column 'PersonName'")]
		public void SqlServerJobPassesServerRefusalAndFreesItsConnection(string button, string id, int nameLength, string message)
		{
			// From an empty pool, so that no connection of an earlier test is handed out again.
			SqlConnection.ClearAllPools();
			string[] entries = { id, new string('A', nameLength) };
			var error = Assert.Throws<SqlException>(() => Click(button, entries));
			Assert.Contains(message, error.Message);
			Assert.Equal("", Rows(NorthWind));
			// A refused call gives its connection back to the pool, so the next one opens no new session.
			int sessions = Sessions();
			Assert.Throws<SqlException>(() => Click(button, entries));
			Assert.Equal(sessions, Sessions());
		}

		[Fact]
		public void TruncateEmptiesPerson()
		{
			Click("btnInsertByJoiningQueries", Entries);
			Assert.Null(Click("btnTruncate"));
			Assert.Equal("", Rows(NorthWind));
		}
	}
}
