/*
 * Maps plain C# classes onto SQLite tables by reflection. The public instance fields marked
 * DataType become columns, and a class's table is created on demand before every read, write or
 * delete. Each public call opens its own connection from the stored path and disposes it when
 * done, so no connection or transaction outlives a call. Values cross over through ToDb and
 * FromDb, which store enums and bools as integers and turn what the reader returns back into each
 * field's type. Row types need a parameterless constructor because Select builds each row with new
 * T() and fills matching fields by column name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Mono.Data.Sqlite;

namespace RabbitSQLite.Rabbit
{
    /// <summary>
    /// Table store on one SQLite file. A row type's table is named after its class, its columns
    /// are the fields marked DataType, and the field marked Key is the primary key, so saving a
    /// row whose key is already stored replaces that row.
    /// </summary>
    public class SQLiteDB
    {
        private readonly string path;

        public SQLiteDB(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Creates the table of T when it is not there yet.
        /// </summary>
        public void CreateTable<T>()
        {
            using (SqliteConnection connection = Open())
            {
                CreateTable(connection, typeof(T));
            }
        }

        /// <summary>
        /// Inserts the rows, replacing stored rows with the same key, in one transaction.
        /// </summary>
        public void Save<T>(IEnumerable<T> rows)
        {
            // Column names and parameter names are built once for all rows. With two columns,
            // values is "@p0,@p1", and parameter i always carries the value of column i.
            FieldInfo[] columns = Columns(typeof(T));
            string names = string.Join(",", columns.Select(c => Quote(c.Name)));
            string values = string.Join(",", columns.Select((c, i) => "@p" + i));
            using (SqliteConnection connection = Open())
            {
                // Making the table first lets a type that was never stored before be saved.
                CreateTable(connection, typeof(T));
                // All inserts run in one explicit transaction. An exception before COMMIT leaves
                // the transaction uncommitted, so none of this batch is kept once the connection
                // closes.
                Execute(connection, "BEGIN");
                foreach (T row in rows)
                {
                    SqliteCommand command = connection.CreateCommand();
                    // INSERT OR REPLACE only replaces a row when the type has a Key column.
                    // Without one every row is appended, which is why callers such as
                    // LoadSchoolData call Clear before Save.
                    command.CommandText = string.Format("INSERT OR REPLACE INTO {0} ({1}) VALUES ({2})", Quote(typeof(T).Name), names, values);
                    for (int i = 0; i < columns.Length; i++)
                    {
                        // ToDb turns null into DBNull, an enum into its integer and a bool into 1
                        // or 0.
                        command.Parameters.AddWithValue("@p" + i, ToDb(columns[i].GetValue(row)));
                    }
                    command.ExecuteNonQuery();
                }
                Execute(connection, "COMMIT");
            }
        }

        /// <summary>
        /// Every stored row of T, in insertion order; none when the table is not there.
        /// </summary>
        public T[] Load<T>() where T : new()
        {
            return Select<T>(null, null);
        }

        /// <summary>
        /// The stored rows of T whose column equals value.
        /// </summary>
        public T[] Load<T>(string column, object value) where T : new()
        {
            return Select<T>(column, value);
        }

        /// <summary>
        /// Deletes the rows of T whose column equals value.
        /// </summary>
        public void Delete<T>(string column, object value)
        {
            using (SqliteConnection connection = Open())
            {
                CreateTable(connection, typeof(T));
                SqliteCommand command = connection.CreateCommand();
                // Column checks the name against the DataType fields and throws ArgumentException
                // for an unknown name before anything is deleted.
                command.CommandText = string.Format("DELETE FROM {0} WHERE {1} = @v", Quote(typeof(T).Name), Quote(Column(typeof(T), column).Name));
                command.Parameters.AddWithValue("@v", ToDb(value));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes every row of T.
        /// </summary>
        public void Clear<T>()
        {
            using (SqliteConnection connection = Open())
            {
                CreateTable(connection, typeof(T));
                Execute(connection, string.Format("DELETE FROM {0}", Quote(typeof(T).Name)));
            }
        }

        private T[] Select<T>(string column, object value) where T : new()
        {
            List<T> rows = new List<T>();
            using (SqliteConnection connection = Open())
            {
                // Creating the table first means reading a type that was never saved returns an
                // empty array.
                CreateTable(connection, typeof(T));
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = string.Format("SELECT * FROM {0}", Quote(typeof(T).Name));
                if (column != null)
                {
                    // The filter uses the same checked column name as Delete. The value goes
                    // through ToDb, so an enum argument matches its stored integer.
                    command.CommandText += string.Format(" WHERE {0} = @v", Quote(Column(typeof(T), column).Name));
                    command.Parameters.AddWithValue("@v", ToDb(value));
                }
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        T row = new T();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Reader columns are matched to fields by name. A column with no such
                            // field, or a NULL value, leaves the field at whatever new T() gave
                            // it.
                            FieldInfo field = typeof(T).GetField(reader.GetName(i));
                            if (field != null && !reader.IsDBNull(i))
                            {
                                field.SetValue(row, FromDb(reader.GetValue(i), field.FieldType));
                            }
                        }
                        rows.Add(row);
                    }
                }
            }
            return rows.ToArray();
        }

        private SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=" + path);
            connection.Open();
            return connection;
        }

        private static void CreateTable(SqliteConnection connection, Type type)
        {
            string columns = string.Join(",", Columns(type).Select(c =>
            {
                DataTypeAttribute data = c.GetCustomAttribute<DataTypeAttribute>(true);
                // A field marked Key gets PRIMARY KEY, which is what lets Save replace a row.
                // data.type prints as the enum name, for example INTEGER.
                string key = c.IsDefined(typeof(KeyAttribute), true) ? " PRIMARY KEY" : string.Empty;
                return Quote(c.Name) + " " + data.type + key;
            }));
            // Because of IF NOT EXISTS, changing a class's columns or key does not alter a table
            // already in the file.
            Execute(connection, string.Format("CREATE TABLE IF NOT EXISTS {0} ({1})", Quote(type.Name), columns));
        }

        private static void Execute(SqliteConnection connection, string sql)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            command.ExecuteNonQuery();
        }

        private static FieldInfo[] Columns(Type type)
        {
            // Only public instance fields with DataType count. Fields of SQLObject types without
            // the attribute are never stored.
            return type.GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Where(f => f.IsDefined(typeof(DataTypeAttribute), true)).ToArray();
        }

        private static FieldInfo Column(Type type, string name)
        {
            FieldInfo field = Columns(type).FirstOrDefault(f => f.Name == name);
            if (field == null)
            {
                throw new ArgumentException(string.Format("{0} has no column {1}", type.Name, name));
            }
            return field;
        }

        private static string Quote(string name)
        {
            return "\"" + name + "\"";
        }

        private static object ToDb(object value)
        {
            if (value == null)
                return DBNull.Value;
            if (value is Enum)
                return Convert.ToInt64(value);
            if (value is bool)
                return (bool)value ? 1 : 0;
            return value;
        }

        private static object FromDb(object value, Type type)
        {
            // SQLite returns integers as Int64, so enums and bools are rebuilt from a long. A
            // stored 1 read into a bool field gives true.
            if (type.IsEnum)
                return Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (type == typeof(bool))
                return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
            // Other values go through ChangeType with the invariant culture. An Int64 5 becomes
            // int 5 for an int field, and a REAL double becomes a float for a float field.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
