/*
 * Holds one source type ID and its percentage as an SQLite record.
 */
namespace ObvaZa
{
    public class SourceTypeTag : RabbitSQLite.SQLObject
    {
        public int SourceTypeID;

        public float Percentage;
    }
}
