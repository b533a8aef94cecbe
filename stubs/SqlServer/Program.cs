// Stand-in for SQL Server: listens on 127.0.0.1:1433 and speaks the part of TDS 7.4 that Mono's
// SqlClient uses for PersonData: pre-login without encryption, login (the Kerberos token is taken
// unchecked, a sign-in stand-in), SQL batches, and RPC calls of sp_executesql or a named stored
// procedure with NVARCHAR and VARCHAR parameters. Each statement and call is handed on to MariaDB
// through MySqlConnector, in the database that the login named; its errors become ERROR tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MySqlConnector;

namespace SqlServer
{
	class Program
	{
		static void Main()
		{
			var listener = new TcpListener(IPAddress.Loopback, 1433);
			listener.Start();
			while (true)
			{
				var client = listener.AcceptTcpClient();
				new Thread(() => Serve(client)).Start();
			}
		}

		static void Serve(TcpClient client)
		{
			MySqlConnection connection = null;
			var stream = client.GetStream();
			byte type;
			byte[] message;
			try
			{
				while ((message = Read(stream, out type)) != null)
				{
					var reply = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
					try
					{
						if (type == 0x12)
							// PRELOGIN answer: VERSION at 11 (6 bytes), ENCRYPTION at 17 (1 byte: not supported)
							reply.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
						else if (type == 0x10)
							connection = Login(message, reply);
						else if (type == 0x01 || type == 0x03)
							Execute(connection, message, type == 0x03, reply);
					}
					catch (MySqlException e)
					{
						Error(reply, e);
					}
					if (reply.BaseStream.Length > 0)
						Write(stream, ((MemoryStream)reply.BaseStream).ToArray());
				}
			}
			catch (IOException)
			{
				// the client is gone
			}
			finally
			{
				connection?.Close();
				client.Close();
			}
		}

		/// <summary>
		/// Opens a MariaDB connection to the database that the LOGIN7 record names and writes the
		/// login answer; the Kerberos token is not checked.
		/// </summary>
		static MySqlConnection Login(byte[] message, BinaryWriter reply)
		{
			string database = Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, 68), 2 * BitConverter.ToUInt16(message, 70));
			var connection = new MySqlConnection(new MySqlConnectionStringBuilder {
				Server = "127.0.0.1", UserID = "root", Database = database }.ConnectionString);
			connection.Open();
			EnvChange(reply, 1, database, "master");
			reply.Write(new byte[] { 0xE3, 8, 0, 7, 5, 0x09, 0x04, 0xD0, 0x00, 0x34, 0 });
			reply.Write((byte)0xAD);
			reply.Write((short)(1 + 4 + 1 + 2 * 10 + 4));
			reply.Write(new byte[] { 1, 0x74, 0, 0, 4 });
			BVarchar(reply, "SQL Server");
			reply.Write(new byte[] { 16, 0, 0, 0 });
			EnvChange(reply, 4, "4096", "4096");
			Done(reply, 0xFD, 0, 0);
			return connection;
		}

		/// <summary>
		/// Runs a SQL batch, or an RPC of sp_executesql or a named procedure, on MariaDB and writes
		/// the DONE tokens with its row count.
		/// </summary>
		static void Execute(MySqlConnection connection, byte[] message, bool rpc, BinaryWriter reply)
		{
			int at = BitConverter.ToInt32(message, 0);
			var command = new MySqlCommand { Connection = connection };
			if (!rpc)
				command.CommandText = Encoding.Unicode.GetString(message, at, message.Length - at);
			else
			{
				int length = BitConverter.ToUInt16(message, at);
				string procedure = length == 0xFFFF ? null : Encoding.Unicode.GetString(message, at + 2, 2 * length);
				at += length == 0xFFFF ? 6 : 4 + 2 * length;
				var names = new List<string>();
				var values = new List<string>();
				while (at < message.Length)
				{
					names.Add(Encoding.Unicode.GetString(message, at + 1, 2 * message[at]));
					at += 1 + 2 * message[at] + 1;
					byte type = message[at];
					if (type != 0xE7 && type != 0xA7)
						throw new NotSupportedException("parameter type " + type);
					int size = BitConverter.ToUInt16(message, at + 8);
					at += 10;
					values.Add(size == 0xFFFF ? null : (type == 0xE7 ? Encoding.Unicode : Encoding.GetEncoding(1252)).GetString(message, at, size));
					at += size == 0xFFFF ? 0 : size;
				}
				int first = 0;
				if (procedure == null)
				{
					// sp_executesql: the statement, its declarations, then the parameters by name
					command.CommandText = values[0];
					first = 2;
				}
				else
					command.CommandText = "CALL " + procedure + "(" + string.Join(",", names) + ")";
				for (int i = first; i < names.Count; i++)
					command.Parameters.AddWithValue(names[i], values[i]);
			}
			int rows = command.ExecuteNonQuery();
			if (rpc)
			{
				Done(reply, 0xFF, 0x10, rows);
				reply.Write((byte)0x79);
				reply.Write(0);
				Done(reply, 0xFE, 0, 0);
			}
			else
				Done(reply, 0xFD, 0x10, rows);
		}

		static void Error(BinaryWriter reply, MySqlException e)
		{
			reply.Write((byte)0xAA);
			reply.Write((short)(4 + 1 + 1 + 2 + 2 * e.Message.Length + 1 + 1 + 4));
			reply.Write(e.Number);
			reply.Write(new byte[] { 1, 16 });
			reply.Write((short)e.Message.Length);
			reply.Write(e.Message.ToCharArray());
			reply.Write((short)0);
			reply.Write(0);
			Done(reply, 0xFD, 0x02, 0);
		}

		static void EnvChange(BinaryWriter reply, byte type, string value, string old)
		{
			reply.Write((byte)0xE3);
			reply.Write((short)(3 + 2 * (value.Length + old.Length)));
			reply.Write(type);
			BVarchar(reply, value);
			BVarchar(reply, old);
		}

		static void BVarchar(BinaryWriter reply, string value)
		{
			reply.Write((byte)value.Length);
			reply.Write(value.ToCharArray());
		}

		static void Done(BinaryWriter reply, byte token, short status, long rows)
		{
			reply.Write(token);
			reply.Write(status);
			reply.Write((short)0);
			reply.Write(rows);
		}

		/// <summary>
		/// Reads one message, joining its packets up to the last; null at the end of the stream.
		/// </summary>
		static byte[] Read(Stream stream, out byte type)
		{
			var message = new MemoryStream();
			var header = new byte[8];
			type = 0;
			do
			{
				if (!ReadFully(stream, header, 8))
					return null;
				type = header[0];
				var payload = new byte[(header[2] << 8 | header[3]) - 8];
				if (!ReadFully(stream, payload, payload.Length))
					return null;
				message.Write(payload, 0, payload.Length);
			}
			while ((header[1] & 0x01) == 0);
			return message.ToArray();
		}

		static bool ReadFully(Stream stream, byte[] buffer, int count)
		{
			for (int done = 0, n; done < count; done += n)
				if ((n = stream.Read(buffer, done, count - done)) == 0)
					return false;
			return true;
		}

		static void Write(Stream stream, byte[] payload)
		{
			int length = payload.Length + 8;
			stream.Write(new byte[] { 0x04, 0x01, (byte)(length >> 8), (byte)length, 0, 0, 1, 0 }, 0, 8);
			stream.Write(payload, 0, payload.Length);
		}
	}
}
