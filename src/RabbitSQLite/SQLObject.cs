using System;

namespace RabbitSQLite
{
    /// <summary>
    /// Base of the data objects: what the server answers, what views pass on in a DataModel, and
    /// what SQLite keeps. Fields marked with DataType are its columns.
    /// </summary>
    [Serializable]
    public class SQLObject
    {
    }

    /// <summary>
    /// A data object that is a row of its own table, named after the class.
    /// </summary>
    [Serializable]
    public class SQLTable : SQLObject
    {
    }
}
