/*
 * Holds one article block's integer ID and text name as SQL-typed fields.
 */
using RabbitSQLite;

namespace ObvaZa
{
    public class ArticleBlockInfo : SQLObject
    {
        [DataType(SQLType.INTEGER)]
        public int ID;

        [DataType(SQLType.TEXT)]
        public string Name;
    }
}
