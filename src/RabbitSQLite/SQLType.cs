namespace RabbitSQLite
{
    /// <summary>
    /// Column affinity of a stored field.
    /// </summary>
    public enum SQLType
    {
        INTEGER,
        REAL,
        TEXT
    }
}
