// A stand-in for SQL Server on a machine that has none. It listens on the loopback at SQL
// Server's port, 1433, speaks just the TDS that System.Data.SqlClient sends for DrabeTo
// (PRELOGIN without encryption, LOGIN7 and SQL batches), and hands each batch on to a local
// MariaDB in its MSSQL mode. Everything it answers comes from MariaDB.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MySqlConnector;

namespace SqlServerStandIn
{
	class Program
	{
		const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Reply = 0x04;
		const int PacketSize = 4096;

		static void Main(string[] args)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 1433);
			listener.Start();
			Console.WriteLine("SQL Server stand-in listening on port 1433");
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				Task.Run(() => Serve(client));
			}
		}

		static void Serve(TcpClient client)
		{
			MySqlConnection mariaDb = null;
			try
			{
				using (client)
				{
					NetworkStream stream = client.GetStream();
					byte type;
					byte[] data;
					while (ReadMessage(stream, out type, out data))
					{
						if (type == PreLogin)
						{
							SendPreLoginReply(stream);
						}
						else if (type == Login7)
						{
							mariaDb = Login(stream, data);
							if (mariaDb == null)
							{
								return;
							}
						}
						else if (type == SqlBatch && mariaDb != null)
						{
							RunBatch(stream, mariaDb, data);
						}
						else
						{
							// Any other message type, such as an RPC request or an attention, ends
							// the connection here, where SQL Server would answer it.
							return;
						}
					}
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e.Message);
			}
			finally
			{
				if (mariaDb != null)
				{
					mariaDb.Dispose();
				}
			}
		}

		/// <summary>Joins the packets of one message; false when the client has closed.</summary>
		static bool ReadMessage(Stream stream, out byte type, out byte[] data)
		{
			MemoryStream message = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			data = null;
			do
			{
				if (!ReadExactly(stream, header, 8))
				{
					return false;
				}
				type = header[0];
				byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
				if (!ReadExactly(stream, body, body.Length))
				{
					return false;
				}
				message.Write(body, 0, body.Length);
			}
			while ((header[1] & 0x01) == 0);
			data = message.ToArray();
			return true;
		}

		static bool ReadExactly(Stream stream, byte[] buffer, int count)
		{
			int read = 0;
			while (read < count)
			{
				int n = stream.Read(buffer, read, count - read);
				if (n == 0)
				{
					return false;
				}
				read += n;
			}
			return true;
		}

		static void SendMessage(Stream stream, byte[] data)
		{
			int offset = 0;
			byte packetId = 1;
			do
			{
				int length = Math.Min(PacketSize - 8, data.Length - offset);
				bool last = offset + length == data.Length;
				byte[] packet = new byte[length + 8];
				packet[0] = Reply;
				packet[1] = (byte)(last ? 0x01 : 0x00);
				packet[2] = (byte)((length + 8) >> 8);
				packet[3] = (byte)(length + 8);
				packet[6] = packetId++;
				Array.Copy(data, offset, packet, 8, length);
				stream.Write(packet, 0, packet.Length);
				offset += length;
			}
			while (offset < data.Length);
			stream.Flush();
		}

		static void SendPreLoginReply(Stream stream)
		{
			// Options: VERSION, ENCRYPTION (0x02: not supported), INSTOPT, THREADID (empty), MARS.
			byte[][] values = { new byte[] { 10, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[0], new byte[] { 0 } };
			MemoryStream reply = new MemoryStream();
			int offset = values.Length * 5 + 1;
			for (int option = 0; option < values.Length; option++)
			{
				reply.Write(new byte[] { (byte)option, (byte)(offset >> 8), (byte)offset, 0, (byte)values[option].Length }, 0, 5);
				offset += values[option].Length;
			}
			reply.WriteByte(0xFF);
			foreach (byte[] value in values)
			{
				reply.Write(value, 0, value.Length);
			}
			SendMessage(stream, reply.ToArray());
		}

		/// <summary>
		/// Opens the MariaDB connection with the login's user and password; a refused login is
		/// answered with the TDS login error, and null is returned.
		/// </summary>
		static MySqlConnection Login(Stream stream, byte[] data)
		{
			string user = Login7String(data, 40);
			string database = Login7String(data, 68);
			byte[] password = Login7Bytes(data, 44);
			for (int i = 0; i < password.Length; i++)
			{
				byte b = (byte)(password[i] ^ 0xA5);
				password[i] = (byte)((b << 4) | (b >> 4));
			}

			MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
			builder.Server = "localhost";
			builder.UserID = user;
			builder.Password = Encoding.Unicode.GetString(password);
			builder.AllowUserVariables = true;
			// A login to master opens MariaDB with no default database, while SQL Server would
			// switch to master.
			if (!string.Equals(database, "master", StringComparison.OrdinalIgnoreCase))
			{
				builder.Database = database;
			}

			MySqlConnection mariaDb = new MySqlConnection(builder.ConnectionString);
			MemoryStream reply = new MemoryStream();
			try
			{
				mariaDb.Open();
				new MySqlCommand("SET sql_mode='MSSQL'", mariaDb).ExecuteNonQuery();
			}
			catch (MySqlException e)
			{
				mariaDb.Dispose();
				WriteMessageToken(reply, 0xAA, 18456, 14, e.Message);
				WriteDone(reply, 0x02, 0);
				SendMessage(stream, reply.ToArray());
				return null;
			}

			byte[] programName = Encoding.Unicode.GetBytes("MariaDB");
			// The login reply holds only LOGINACK and DONE, without the ENVCHANGE tokens for
			// database, language and packet size that SQL Server sends.
			reply.WriteByte(0xAD);
			WriteUInt16(reply, 1 + 4 + 1 + programName.Length + 4);
			reply.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04, (byte)(programName.Length / 2) }, 0, 6);
			reply.Write(programName, 0, programName.Length);
			reply.Write(new byte[] { 10, 0, 0, 0 }, 0, 4);
			WriteDone(reply, 0x00, 0);
			SendMessage(stream, reply.ToArray());
			return mariaDb;
		}

		static byte[] Login7Bytes(byte[] data, int position)
		{
			int offset = data[position] | (data[position + 1] << 8);
			int length = (data[position + 2] | (data[position + 3] << 8)) * 2;
			byte[] value = new byte[length];
			Array.Copy(data, offset, value, 0, length);
			return value;
		}

		static string Login7String(byte[] data, int position)
		{
			return Encoding.Unicode.GetString(Login7Bytes(data, position));
		}

		/// <summary>
		/// Runs the batch on MariaDB as it came: its warnings go back as INFO, an error as ERROR,
		/// success as DONE with the row count.
		/// </summary>
		static void RunBatch(Stream stream, MySqlConnection mariaDb, byte[] data)
		{
			int headersLength = BitConverter.ToInt32(data, 0);
			string sql = Encoding.Unicode.GetString(data, headersLength, data.Length - headersLength);

			List<MySqlError> warnings = new List<MySqlError>();
			MySqlInfoMessageEventHandler collect = (sender, e) => warnings.AddRange(e.Errors);
			MemoryStream reply = new MemoryStream();
			mariaDb.InfoMessage += collect;
			try
			{
				// Every batch runs through ExecuteNonQuery, so a SELECT sends back no columns or
				// rows, only a DONE with the affected count; SQL Server returns its result sets.
				int rows = new MySqlCommand(sql, mariaDb).ExecuteNonQuery();
				foreach (MySqlError warning in warnings)
				{
					WriteMessageToken(reply, 0xAB, (int)warning.ErrorCode, 0, warning.Message);
				}
				// One DONE covers the whole batch, where SQL Server sends one for each statement.
				WriteDone(reply, 0x10, Math.Max(rows, 0));
			}
			catch (MySqlException e)
			{
				WriteMessageToken(reply, 0xAA, e.Number, 16, e.Message);
				WriteDone(reply, 0x02, 0);
			}
			finally
			{
				mariaDb.InfoMessage -= collect;
			}
			SendMessage(stream, reply.ToArray());
		}

		/// <summary>Writes an ERROR (0xAA) or INFO (0xAB) token.</summary>
		static void WriteMessageToken(MemoryStream reply, byte token, int number, byte errorClass, string message)
		{
			byte[] text = Encoding.Unicode.GetBytes(message);
			byte[] server = Encoding.Unicode.GetBytes("localhost");
			reply.WriteByte(token);
			WriteUInt16(reply, 4 + 1 + 1 + 2 + text.Length + 1 + server.Length + 1 + 4);
			reply.Write(BitConverter.GetBytes(number), 0, 4);
			reply.WriteByte(1);
			reply.WriteByte(errorClass);
			WriteUInt16(reply, text.Length / 2);
			reply.Write(text, 0, text.Length);
			reply.WriteByte((byte)(server.Length / 2));
			reply.Write(server, 0, server.Length);
			reply.WriteByte(0);
			reply.Write(BitConverter.GetBytes(1), 0, 4);
		}

		static void WriteDone(MemoryStream reply, ushort status, long rowCount)
		{
			reply.WriteByte(0xFD);
			WriteUInt16(reply, status);
			WriteUInt16(reply, 0);
			reply.Write(BitConverter.GetBytes(rowCount), 0, 8);
		}

		static void WriteUInt16(MemoryStream reply, int value)
		{
			reply.WriteByte((byte)value);
			reply.WriteByte((byte)(value >> 8));
		}
	}
}
