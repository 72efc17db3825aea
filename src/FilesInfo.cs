/*
 * A file record stored as four text columns; the SourcesInfo converters build file names by
 * joining its MD5 and Type.
 */
using System;
using RabbitSQLite;

[Serializable]
public class FilesInfo:SQLObject
{
    [DataType(SQLType.TEXT)]
    public string SourceID;
    [DataType(SQLType.TEXT)]
    public string Type;
    [DataType(SQLType.TEXT)]
    public string MD5;
    [DataType(SQLType.TEXT)]
    public string Name;

}
