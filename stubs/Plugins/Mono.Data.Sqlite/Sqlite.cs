// Stand-in for Mono.Data.Sqlite (the SQLite ADO.NET provider Unity ships): the same names, handing
// every call on to Microsoft.Data.Sqlite, so the types also work as DbConnection, DbCommand, ...
using System.Data;
using System.Data.Common;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
	/// <summary>A connection; takes Mono's connection strings ("Data Source=file.db;Version=3", "URI=file:file.db").</summary>
	public class SqliteConnection : Ms.SqliteConnection
	{
		public SqliteConnection() { }

		public SqliteConnection(string connectionString) : base(Translate(connectionString)) { }

		public override string ConnectionString
		{
			get { return base.ConnectionString; }
			set { base.ConnectionString = Translate(value); }
		}

		public new SqliteCommand CreateCommand()
		{
			return new SqliteCommand(null, this);
		}

		/// <summary>Keeps the data source and drops the keywords Microsoft.Data.Sqlite does not know (Version, ...).</summary>
		static string Translate(string connectionString)
		{
			if (string.IsNullOrEmpty(connectionString))
			{
				return connectionString;
			}
			DbConnectionStringBuilder mono = new DbConnectionStringBuilder();
			mono.ConnectionString = connectionString;
			object source;
			if (!mono.TryGetValue("Data Source", out source) && mono.TryGetValue("URI", out source))
			{
				string uri = source.ToString();
				source = uri.StartsWith("file:") ? uri.Substring("file:".Length) : uri;
			}
			// Only the data source is carried over, so every other keyword in the string has no
			// effect here. For example, "Version=2" opens normally in this stub, while
			// Mono.Data.Sqlite rejects any Version other than 3.
			Ms.SqliteConnectionStringBuilder ms = new Ms.SqliteConnectionStringBuilder();
			if (source != null)
			{
				ms.DataSource = source.ToString();
			}
			return ms.ToString();
		}
	}

	/// <summary>A command; ExecuteReader gives a Mono-named SqliteDataReader.</summary>
	public class SqliteCommand : Ms.SqliteCommand
	{
		public SqliteCommand(string commandText, SqliteConnection connection) : base(commandText, connection) { }

		public new SqliteDataReader ExecuteReader()
		{
			return new SqliteDataReader(base.ExecuteReader());
		}

		public new SqliteDataReader ExecuteReader(CommandBehavior behavior)
		{
			return new SqliteDataReader(base.ExecuteReader(behavior));
		}
	}

	/// <summary>Reads the rows of a query; every call goes to the Microsoft.Data.Sqlite reader.</summary>
	public class SqliteDataReader : DbDataReader
	{
		readonly Ms.SqliteDataReader reader;

		internal SqliteDataReader(Ms.SqliteDataReader reader)
		{
			this.reader = reader;
		}

		public override object this[int ordinal] { get { return reader[ordinal]; } }
		public override object this[string name] { get { return reader[name]; } }
		public override int Depth { get { return reader.Depth; } }
		public override int FieldCount { get { return reader.FieldCount; } }
		public override bool HasRows { get { return reader.HasRows; } }
		public override bool IsClosed { get { return reader.IsClosed; } }
		public override int RecordsAffected { get { return reader.RecordsAffected; } }

		public override bool Read() { return reader.Read(); }
		public override bool NextResult() { return reader.NextResult(); }
		public override void Close() { reader.Close(); }
		public override bool GetBoolean(int ordinal) { return reader.GetBoolean(ordinal); }
		public override byte GetByte(int ordinal) { return reader.GetByte(ordinal); }
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override char GetChar(int ordinal) { return reader.GetChar(ordinal); }
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override string GetDataTypeName(int ordinal) { return reader.GetDataTypeName(ordinal); }
		public override System.DateTime GetDateTime(int ordinal) { return reader.GetDateTime(ordinal); }
		public override decimal GetDecimal(int ordinal) { return reader.GetDecimal(ordinal); }
		public override double GetDouble(int ordinal) { return reader.GetDouble(ordinal); }
		public override System.Type GetFieldType(int ordinal) { return reader.GetFieldType(ordinal); }
		public override float GetFloat(int ordinal) { return reader.GetFloat(ordinal); }
		public override System.Guid GetGuid(int ordinal) { return reader.GetGuid(ordinal); }
		public override short GetInt16(int ordinal) { return reader.GetInt16(ordinal); }
		public override int GetInt32(int ordinal) { return reader.GetInt32(ordinal); }
		public override long GetInt64(int ordinal) { return reader.GetInt64(ordinal); }
		public override string GetName(int ordinal) { return reader.GetName(ordinal); }
		public override int GetOrdinal(string name) { return reader.GetOrdinal(name); }
		public override string GetString(int ordinal) { return reader.GetString(ordinal); }
		public override object GetValue(int ordinal) { return reader.GetValue(ordinal); }
		public override int GetValues(object[] values) { return reader.GetValues(values); }
		public override bool IsDBNull(int ordinal) { return reader.IsDBNull(ordinal); }
		public override System.Collections.IEnumerator GetEnumerator() { return reader.GetEnumerator(); }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				reader.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
