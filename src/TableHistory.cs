/*
 * A row holding a table name and its update-time text, keyed by integer id.
 */
using UnityEngine;
using RabbitSQLite;
public class TableHistory:SQLTable
{
    [Key,DataType(SQLType.INTEGER)]
    public int id;

    [DataType(SQLType.TEXT)]
    public string tablename;

    [DataType(SQLType.TEXT)]
    public string updatetime;

}
