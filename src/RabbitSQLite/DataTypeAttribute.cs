using System;

namespace RabbitSQLite
{
    /// <summary>
    /// Marks a field as a column of the row's table, with its SQLite type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DataTypeAttribute : Attribute
    {
        public SQLType type;

        public DataTypeAttribute(SQLType type)
        {
            this.type = type;
        }
    }

    /// <summary>
    /// Marks the key column: a row saved with a key already stored replaces that row.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class KeyAttribute : Attribute
    {
    }
}
