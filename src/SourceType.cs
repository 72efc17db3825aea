/*
 * A column-mapped row describing one source kind by id, name, table name, relation name and short
 * name. It also has separate text columns ID and Name.
 */
using UnityEngine;
using RabbitSQLite;
public class SourceType : SQLTable {

    [DataType(SQLType.INTEGER)]
    public int id;
    [DataType(SQLType.TEXT)]
    public string name;
    [DataType(SQLType.TEXT)]
    public string tablename;
    [DataType(SQLType.TEXT)]
    public string relationname;
    [DataType(SQLType.TEXT)]
    public string smallname;
    [DataType(SQLType.TEXT)]
    public string ID;
    [DataType(SQLType.TEXT)]
    public string Name;

}
