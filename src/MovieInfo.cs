/*
 * A movie-table row whose columns are mapped with DataType attributes, plus two fields that have
 * no such attribute. SourcesInfo.ToMovieInfo fills it and sets filename to the first file's MD5.
 * ImageInfo.MovieToImage then turns it into an image entry by adding ".png" to that filename.
 */
using System;
using RabbitSQLite;
[System.Serializable]
public class MovieInfo : SQLTable
{
    [DataType(SQLType.INTEGER)]
    public int id;

    [DataType(SQLType.INTEGER)]
    public int uid;

    [DataType(SQLType.INTEGER)]
    public int tid;

    [DataType(SQLType.INTEGER)]
    public int apply;

    [DataType(SQLType.TEXT)]
    public string zikan;

    [DataType(SQLType.TEXT)]
    public string pannhuretto;

    [DataType(SQLType.TEXT)]
    public string movname;

    [DataType(SQLType.INTEGER)]
    public int look;

    [DataType(SQLType.INTEGER)]
    public int good;

    [DataType(SQLType.TEXT)]
    public string sakka;

    [DataType(SQLType.TEXT)]
    public string sourcetype;

    [DataType(SQLType.TEXT)]
    public string filename;
    [DataType(SQLType.TEXT)]
    public string entension;
    [DataType(SQLType.TEXT)]
    public string md5;
    [DataType(SQLType.INTEGER)]
    public int stid;
    [DataType(SQLType.TEXT)]
    public string mgercontent;
    [DataType(SQLType.TEXT)]
    public string applytime;
    /// <summary>
    /// Has no DataType attribute, unlike the column fields above it.
    /// </summary>
    public string timelong;

    /// <summary>
    /// Has no DataType attribute. The row is filled from SourcesInfo without setting this array.
    /// </summary>
    public FilesInfo[] file;

    /// <summary>
    /// Returns false when filename is null or empty. ToMovieInfo leaves filename null when the
    /// source has no files.
    /// </summary>
    public bool HasMovie()
    {
        return !string.IsNullOrEmpty(this.filename);
    }

}
