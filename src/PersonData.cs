/*
 * A single Windows form that inserts four person rows, read from four id/name text box pairs, into
 * a Person table by three routes: one batched SQL text command, an XML document handed to a SQL
 * Server stored procedure, and an array-bound Oracle stored procedure call. Each click handler
 * reads the text boxes at click time and opens its own connection. It runs one command, closes the
 * connection in a finally block and, for inserts, shows the affected-row count. The handlers share
 * only the two connection strings and the text boxes, so they can be clicked in any order.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using System.Data.SqlClient;
using System.Data;

using System.IO;


using Oracle.DataAccess.Client;

namespace MultipleInsertSample
{
	public class PersonData : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox txtPersonId2;
		private System.Windows.Forms.TextBox txtPersonName2;
		private System.Windows.Forms.TextBox txtPersonName1;
		private System.Windows.Forms.TextBox txtPersonId1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtPersonId3;
		private System.Windows.Forms.TextBox txtPersonName3;
		private System.Windows.Forms.TextBox txtPersonName4;
		private System.Windows.Forms.TextBox txtPersonId4;
		private System.Windows.Forms.Button btnTruncate;
		private System.Windows.Forms.Button btnInsertByJoiningQueries;
		private System.Windows.Forms.Button btnInsertByXMLInput;
		private System.Windows.Forms.Button btnOracleODPNET;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Used by the batched insert, the XML insert and the truncate button; only the Oracle
		/// button uses the other string.
		/// </summary>
		string connectionString = "database=localhost; integrated security=SSPI; initial catalog=NorthWind";
		/// <summary>
		/// The Oracle user that the setup creates; its schema holds Person and sp_InsertByODPNET.
		/// </summary>
		string oracleConnectionString = "User Id=person; Password=person; Data Source=localhost";
		public PersonData()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ){
			// components is never assigned by InitializeComponent, so it stays null and only the
			// base disposal runs.
			if (disposing && components != null){
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.txtPersonId2 = new System.Windows.Forms.TextBox();
			this.txtPersonName2 = new System.Windows.Forms.TextBox();
			this.txtPersonName1 = new System.Windows.Forms.TextBox();
			this.txtPersonId1 = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.txtPersonId3 = new System.Windows.Forms.TextBox();
			this.txtPersonName3 = new System.Windows.Forms.TextBox();
			this.txtPersonName4 = new System.Windows.Forms.TextBox();
			this.txtPersonId4 = new System.Windows.Forms.TextBox();
			this.btnInsertByJoiningQueries = new System.Windows.Forms.Button();
			this.btnTruncate = new System.Windows.Forms.Button();
			this.btnInsertByXMLInput = new System.Windows.Forms.Button();
			this.btnOracleODPNET = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txtPersonId2
			// 
			this.txtPersonId2.Location = new System.Drawing.Point(48, 96);
			this.txtPersonId2.Name = "txtPersonId2";
			this.txtPersonId2.TabIndex = 3;
			this.txtPersonId2.Text = "2";
			// 
			// txtPersonName2
			// 
			this.txtPersonName2.Location = new System.Drawing.Point(192, 96);
			this.txtPersonName2.Name = "txtPersonName2";
			this.txtPersonName2.TabIndex = 4;
			this.txtPersonName2.Text = "BB";
			// 
			// txtPersonName1
			// 
			this.txtPersonName1.Location = new System.Drawing.Point(192, 72);
			this.txtPersonName1.Name = "txtPersonName1";
			this.txtPersonName1.TabIndex = 1;
			this.txtPersonName1.Text = "AA";
			// 
			// txtPersonId1
			// 
			this.txtPersonId1.Location = new System.Drawing.Point(48, 72);
			this.txtPersonId1.Name = "txtPersonId1";
			this.txtPersonId1.TabIndex = 0;
			this.txtPersonId1.Text = "1";
			// 
			// label1
			// 
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(200, 48);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 23);
			this.label1.TabIndex = 4;
			this.label1.Text = "Person Name";
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.Location = new System.Drawing.Point(64, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 23);
			this.label2.TabIndex = 5;
			this.label2.Text = "Person Id";
			// 
			// txtPersonId3
			// 
			this.txtPersonId3.Location = new System.Drawing.Point(48, 120);
			this.txtPersonId3.Name = "txtPersonId3";
			this.txtPersonId3.TabIndex = 5;
			this.txtPersonId3.Text = "3";
			// 
			// txtPersonName3
			// 
			this.txtPersonName3.Location = new System.Drawing.Point(192, 120);
			this.txtPersonName3.Name = "txtPersonName3";
			this.txtPersonName3.TabIndex = 6;
			this.txtPersonName3.Text = "CC";
			// 
			// txtPersonName4
			// 
			this.txtPersonName4.Location = new System.Drawing.Point(192, 144);
			this.txtPersonName4.Name = "txtPersonName4";
			this.txtPersonName4.TabIndex = 8;
			this.txtPersonName4.Text = "DD";
			// 
			// txtPersonId4
			// 
			this.txtPersonId4.Location = new System.Drawing.Point(48, 144);
			this.txtPersonId4.Name = "txtPersonId4";
			this.txtPersonId4.TabIndex = 7;
			this.txtPersonId4.Text = "4";
			// 
			// btnInsertByJoiningQueries
			// 
			this.btnInsertByJoiningQueries.Location = new System.Drawing.Point(48, 200);
			this.btnInsertByJoiningQueries.Name = "btnInsertByJoiningQueries";
			this.btnInsertByJoiningQueries.Size = new System.Drawing.Size(248, 24);
			this.btnInsertByJoiningQueries.TabIndex = 9;
			this.btnInsertByJoiningQueries.Text = "Insert All by Joining Queries";
			this.btnInsertByJoiningQueries.Click += new System.EventHandler(this.btnInsertByJoiningQueries_Click);
			// 
			// btnTruncate
			// 
			this.btnTruncate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnTruncate.ForeColor = System.Drawing.Color.Blue;
			this.btnTruncate.Location = new System.Drawing.Point(80, 8);
			this.btnTruncate.Name = "btnTruncate";
			this.btnTruncate.Size = new System.Drawing.Size(192, 23);
			this.btnTruncate.TabIndex = 10;
			this.btnTruncate.Text = "Truncate Table and Start Over ";
			this.btnTruncate.Click += new System.EventHandler(this.btnTruncate_Click);
			// 
			// btnInsertByXMLInput
			// 
			this.btnInsertByXMLInput.Location = new System.Drawing.Point(48, 232);
			this.btnInsertByXMLInput.Name = "btnInsertByXMLInput";
			this.btnInsertByXMLInput.Size = new System.Drawing.Size(248, 48);
			this.btnInsertByXMLInput.TabIndex = 11;
			this.btnInsertByXMLInput.Text = "Insert All by Forming XML String and Passing to SQL Server 2000 Stored Proc";
			this.btnInsertByXMLInput.Click += new System.EventHandler(this.btnInsertByXMLInput_Click);
			// 
			// btnOracleODPNET
			// 
			this.btnOracleODPNET.Location = new System.Drawing.Point(64, 296);
			this.btnOracleODPNET.Name = "btnOracleODPNET";
			this.btnOracleODPNET.Size = new System.Drawing.Size(232, 32);
			this.btnOracleODPNET.TabIndex = 12;
			this.btnOracleODPNET.Text = "Insert All in Oracle Database using ODP.NET";
			this.btnOracleODPNET.Click += new System.EventHandler(this.btnOracleODPNET_Click);
			// 
			// PersonData
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(338, 408);
			this.Controls.Add(this.btnOracleODPNET);
			this.Controls.Add(this.btnInsertByXMLInput);
			this.Controls.Add(this.btnTruncate);
			this.Controls.Add(this.btnInsertByJoiningQueries);
			this.Controls.Add(this.txtPersonId3);
			this.Controls.Add(this.txtPersonName3);
			this.Controls.Add(this.txtPersonName4);
			this.Controls.Add(this.txtPersonId4);
			this.Controls.Add(this.txtPersonId1);
			this.Controls.Add(this.txtPersonName1);
			this.Controls.Add(this.txtPersonName2);
			this.Controls.Add(this.txtPersonId2);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "PersonData";
			this.Text = "Insert Person Data";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(){
			Application.Run(new PersonData());
		}

		private void btnInsertByJoiningQueries_Click(object sender, System.EventArgs e)
		{
			// All four inserts go to the server as one batch in a single round trip, with values
			// bound as parameters rather than spliced into the text.
			string sqlString = "INSERT INTO Person VALUES ( @PersonId1, @PersonName1);";
			sqlString = sqlString + "INSERT INTO Person VALUES ( @PersonId2, @PersonName2);";
			sqlString = sqlString + "INSERT INTO Person VALUES ( @PersonId3, @PersonName3);";
			sqlString = sqlString + "INSERT INTO Person VALUES ( @PersonId4, @PersonName4);";

			SqlConnection objConnection = new SqlConnection(connectionString);
			SqlCommand objCommand = new SqlCommand(sqlString, objConnection);
			objCommand.CommandType = CommandType.Text;
			objCommand.Parameters.AddWithValue("@PersonId1", @txtPersonId1.Text.Trim());
			objCommand.Parameters.AddWithValue("@PersonName1", @txtPersonName1.Text.Trim());
			objCommand.Parameters.AddWithValue("@PersonId2", @txtPersonId2.Text.Trim());
			objCommand.Parameters.AddWithValue("@PersonName2", @txtPersonName2.Text.Trim());
			objCommand.Parameters.AddWithValue("@PersonId3", @txtPersonId3.Text.Trim());
			objCommand.Parameters.AddWithValue("@PersonName3", @txtPersonName3.Text.Trim());
			objCommand.Parameters.AddWithValue("@PersonId4", @txtPersonId4.Text.Trim());
			objCommand.Parameters.AddWithValue("@PersonName4", @txtPersonName4.Text.Trim());
			// Open sits outside the try, so a failed open leaves nothing to close; a failed
			// execute still closes the connection in finally.
			objConnection.Open();
			int insertedRecords;
			try
			{
				// For the batch this is the combined row count, e.g. 4 when every insert succeeds;
				// an exception skips the message box.
				insertedRecords = objCommand.ExecuteNonQuery();
			}
			finally
			{
				objConnection.Close();
			}

			MessageBox.Show("Number of records affected : " + insertedRecords.ToString());
		}

		/// <summary>
		/// Builds a two-column DataTable from the text boxes and serialises it as XML with no
		/// schema.
		/// </summary>
		private string GetXml()
		{
			// Create Table
			DataTable dtPerson = new DataTable();

			// Create Columns
			dtPerson.Columns.Add("PersonId", System.Type.GetType("System.Int32"));
			dtPerson.Columns.Add("PersonName", System.Type.GetType("System.String"));

			// Convert.ToInt32 throws FormatException on an empty or non-numeric id, so no XML is
			// produced for bad input.
			DataRow dr = dtPerson.NewRow();
			dr["PersonId"] = System.Convert.ToInt32(@txtPersonId1.Text.Trim());
			dr["PersonName"] = @txtPersonName1.Text.Trim();
			dtPerson.Rows.Add(dr);

			dr = dtPerson.NewRow();
			dr["PersonId"] = System.Convert.ToInt32(@txtPersonId2.Text.Trim());
			dr["PersonName"] = @txtPersonName2.Text.Trim();
			dtPerson.Rows.Add(dr);

			dr = dtPerson.NewRow();
			dr["PersonId"] = System.Convert.ToInt32(@txtPersonId3.Text.Trim());
			dr["PersonName"] = @txtPersonName3.Text.Trim();
			dtPerson.Rows.Add(dr);

			dr = dtPerson.NewRow();
			dr["PersonId"] = System.Convert.ToInt32(@txtPersonId4.Text.Trim());
			dr["PersonName"] = @txtPersonName4.Text.Trim();
			dtPerson.Rows.Add(dr);

			// Name the table Person
			dtPerson.TableName = "Person";

			// The DataSet and table names become the root and row elements, e.g. defaults give
			// <PersonData><Person><PersonId>1</PersonId><PersonName>AA</PersonName></Person>… with
			// four Person elements.
			DataSet dsPerson = new DataSet();
			dsPerson.DataSetName = "PersonData";
			dsPerson.Tables.Add(dtPerson);

			StringWriter writer = new StringWriter();
			dsPerson.WriteXml(writer);

			return writer.ToString();
		}
		private void btnInsertByXMLInput_Click(object sender, System.EventArgs e)
		{
			string strXml = GetXml();

			SqlConnection objConnection = new SqlConnection(connectionString);
			SqlCommand objCommand = new SqlCommand("sp_InsertByXML", objConnection);

			objCommand.CommandType = CommandType.StoredProcedure;
			// The XML text is passed as the procedure's single parameter, sized at 4000
			// characters.
			objCommand.Parameters.Add("@strXML", SqlDbType.VarChar, 4000);
			objCommand.Parameters[0].Value = strXml;
			objConnection.Open();
			int insertedRecords;
			try
			{
				insertedRecords = objCommand.ExecuteNonQuery();
			}
			finally
			{
				objConnection.Close();
			}

			MessageBox.Show("Number of records affected : " + insertedRecords.ToString());
		}

		private void btnOracleODPNET_Click(object sender, System.EventArgs e)
		{
			// Both arrays are built in the same order, so index i pairs the id and name from text
			// box pair i+1.
			int[] arrPersonId = { System.Convert.ToInt32(@txtPersonId1.Text.Trim()),
									System.Convert.ToInt32(@txtPersonId2.Text.Trim()),
									System.Convert.ToInt32(@txtPersonId3.Text.Trim()),
									System.Convert.ToInt32(@txtPersonId4.Text.Trim())};

			string[] arrPersonName = { @txtPersonName1.Text.Trim(),
									@txtPersonName2.Text.Trim(),
									@txtPersonName3.Text.Trim(),
									@txtPersonName4.Text.Trim()};


			OracleConnection objConnection = new OracleConnection(oracleConnectionString);
			OracleCommand objCommand = new OracleCommand("sp_InsertByODPNET", objConnection);

			objCommand.CommandType = CommandType.StoredProcedure;
			// Array binding runs the procedure once per element, 4 times here, in one call; every
			// parameter value must be an array of this length.
			objCommand.ArrayBindCount = arrPersonId.Length;
			
			// Parameters are added in the order the procedure is expected to take them, since
			// ODP.NET binds by position unless BindByName is set.
			objCommand.Parameters.Add("@PersonId", OracleDbType.Int32);
			objCommand.Parameters[0].Value = arrPersonId;
			// The size of 100 applies to each name in the array.
			objCommand.Parameters.Add("@PersonName", OracleDbType.Varchar2, 100);
			objCommand.Parameters[1].Value = arrPersonName;

			objConnection.Open();
			int insertedRecords;
			try
			{
				insertedRecords = objCommand.ExecuteNonQuery();
			}
			finally
			{
				objConnection.Close();
			}

			MessageBox.Show("Number of records affected : " + insertedRecords.ToString());
		}

		/// <summary>
		/// Empties the SQL Server Person table used by the first two buttons; the Oracle table is
		/// not touched.
		/// </summary>
		private void btnTruncate_Click(object sender, System.EventArgs e)
		{
			SqlConnection objConnection = new SqlConnection(connectionString);
			SqlCommand objCommand = new SqlCommand("TRUNCATE TABLE Person", objConnection);
			objConnection.Open();
			try
			{
				objCommand.ExecuteNonQuery();
			}
			finally
			{
				objConnection.Close();
			}
		}

	}
}
