/*
 * An image file record. LabelInfo.GetLabelImages creates these and sets only filename, joining a
 * base name and an extension.
 */
using RabbitSQLite;

public class SourceImage: SQLObject
{
    [DataType(SQLType.INTEGER)]
    public int id;

    [DataType(SQLType.TEXT)]
    public string name;

    [DataType(SQLType.TEXT)]
    public int createtime;

    [DataType(SQLType.TEXT)]
    public string filename;

    [DataType(SQLType.TEXT)]
    public string md5; 
    [DataType(SQLType.TEXT)]
    public string entension;
}
