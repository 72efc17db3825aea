/*
 * A generic source record that holds metadata and a FilesInfo array, with converters into
 * MovieInfo, LabelInfo and OtherInfo rows. Each converter copies the shared ids and text fields
 * and derives the file columns from file. The movie form keeps only the first file. The label form
 * joins MD5s and types into two comma-separated lists. The other form builds parallel lists of
 * names, MD5s, types and name-plus-type file names. The array helpers convert element by element
 * and keep the order. ArrayToOtherInfo instead folds the first file of each of several sources
 * into a single OtherInfo.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RabbitSQLite;
[Serializable]
public class SourcesInfo : SQLObject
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
    public string info;

    [DataType(SQLType.TEXT)]
    public string sourceName;
    [DataType(SQLType.INTEGER)]
    public int stid;
    [DataType(SQLType.TEXT)]
    public string createtime;
    /// <summary>
    /// Has no DataType attribute. ToMovieInfo reads file.Length, and ToLabelInfo and ToOtherInfo
    /// loop over it, so all three need a non-null array. ArrayToOtherInfo and
    /// ImageInfo.SourceToImage index file[0] directly.
    /// </summary>
    public FilesInfo[] file ;


    public class MovieInfoCopy : SourcesInfo { }
    public MovieInfo ToMovieInfo()
    {

        MovieInfo info = new MovieInfo();
        info.uid = this.uid;
        info.id = this.id;
        info.tid = this.tid;
        info.zikan = this.zikan;
        // pannhuretto is filled from info here, whereas ToLabelInfo fills its info from
        // pannhuretto.
        info.pannhuretto = this.info;
        info.movname = this.sourceName;
        info.look = look;
        info.good = good;
        info.sourcetype = this.sourcetype;
        info.apply = apply;
        // With an empty file array, entension and md5 stay null, so filename below is null and
        // HasMovie returns false.
        if (file.Length > 0)
        {
            info.entension = this.file[0].Type;
            info.md5 = this.file[0].MD5;
        } 
        // filename holds only the MD5, with no extension. ImageInfo.MovieToImage later appends
        // ".png" to it.
        info.filename = info.md5;
        info.stid = this.stid;
        return info;
    }
    /// <summary>
    /// Returns one MovieInfo per source, in input order. An empty input array gives an empty
    /// result.
    /// </summary>
    public static MovieInfo[] ToMovieInfoArray(SourcesInfo[] infos)
    {
        List<MovieInfo> sourcesInfos = new List<MovieInfo>();
        foreach (SourcesInfo info in infos)
        {
            sourcesInfos.Add(info.ToMovieInfo());
        }
        return sourcesInfos.ToArray();
    }

    public class LabelInfoCopy : SourcesInfo { }



  

    public ObvaZa.LabelInfo ToLabelInfo()
    {
        ObvaZa.LabelInfo info = new ObvaZa.LabelInfo();
        info.apply = this.apply;
        info.uid = this.uid;
        info.id = this.id;
        info.tid = this.tid; 
        info.stid = this.stid;
        info.name = sourceName;
        info.sourcetype = sourcetype;
        info.createtime = createtime;
        info.info = pannhuretto;
        // The loop variable shadows the field, but this.file[0] still reads the field's first
        // element. Adding to a null string yields just the added text, so the first file starts
        // both lists without a comma. Example: MD5s "a","b" with types ".png",".jpg" give
        // filenames "a,b" and entensions ".png,.jpg".
        foreach (FilesInfo file in file)
        {

            if (file.MD5 == this.file[0].MD5)
            {
                info.filenames += file.MD5;
                info.entensions += file.Type;
            }
            else
            {
                info.filenames =  info.filenames + "," + file.MD5;
                info.entensions =  info.entensions + "," + file.Type;
            }
        }
        return info;
    }
    /// <summary>
    /// Returns one LabelInfo per source, in input order.
    /// </summary>
    public static ObvaZa.LabelInfo[] ToLabelInfoArray(SourcesInfo[] infos)
    {
        List<ObvaZa.LabelInfo> sourcesInfos = new List<ObvaZa.LabelInfo>();
        foreach (SourcesInfo info in infos)
        {
            sourcesInfos.Add(info.ToLabelInfo());
        }
        return sourcesInfos.ToArray();
    }
    public class  OtherInfoCopy : SourcesInfo { }


    /// <summary>
    /// When a file's MD5 matches the first file's, the four lists are reset rather than appended
    /// to. Each other file adds a comma and its own values. names repeats sourceName once per file,
    /// so a source named "n" with two files gets "n,n".
    /// </summary>
    public ObvaZa.OtherInfo ToOtherInfo()
    {
        ObvaZa.OtherInfo save = new ObvaZa.OtherInfo();
        foreach (FilesInfo file in file)
        { 
            if (file.MD5 == this.file[0].MD5)
            {
                save.names = sourceName;
                save.md5s = file.MD5;
                save.entensions = file.Type;
                save.filenames = file.MD5 + file.Type;
            }
            else
            {
                save.names = save.names + "," + sourceName;
                save.md5s = save.md5s + "," + file.MD5;
                save.entensions = save.entensions + "," + file.Type;
                save.filenames = save.filenames + "," + file.MD5 + file.Type; 
            } 
        }
        // pannhurettos takes info, not pannhuretto. id, apply and sakka are left at their
        // defaults.
        save.pannhurettos = info;
        save.createtime = createtime;
          
        save.stid =stid;
        save.name = sourceName;
        save.tid = tid;
        save.uid = uid;
       
        return save;
    }
    
     /// <summary>
     /// Returns one OtherInfo per source, in input order, each built independently by ToOtherInfo.
     /// </summary>
     public static ObvaZa.OtherInfo[] ToOtherInfoArray(SourcesInfo[] infos)
    {
        List<ObvaZa.OtherInfo> sourcesInfos = new List<ObvaZa.OtherInfo>();
        foreach (SourcesInfo info in infos)
        {
            sourcesInfos.Add(info.ToOtherInfo());
        }
        return sourcesInfos.ToArray(); 
    }
    
    /// <summary>
    /// Builds one OtherInfo with one comma-separated entry per source, taken from each source's
    /// first file only. infos[0] is matched by reference, so the first source starts each list and
    /// every later one appends to it. Example: two sources with MD5s "a","b" and types
    /// ".doc",".xls" give filenames "a.doc,b.xls". sizes stays empty. stid comes from the first
    /// source, so an empty array throws at infos[0].
    /// </summary>
    public static ObvaZa.OtherInfo ArrayToOtherInfo(SourcesInfo[] infos)
    {
        string names = string.Empty;
        string filename = string.Empty;
        string entension = string.Empty;
        string pannhuretto = string.Empty;
        string sizes = string.Empty;
        string md5 = string.Empty;
        foreach (SourcesInfo info in infos)
        {
            if(info == infos[0])
            {
                names = info.sourceName;
                filename = info.file[0].MD5 + info.file[0].Type;
                entension = info.file[0].Type;
                pannhuretto = info.info;
                md5 = info.file[0].MD5;
            }
            else
            {
                names =names+"," + info.sourceName;
                filename =filename+"," + info.file[0].MD5 + info.file[0].Type;
                entension =entension+"," + info.file[0].Type;
                pannhuretto =pannhuretto+"," + info.info;
                md5 =md5+"," + info.file[0].MD5;
            }
        }
        return  new ObvaZa.OtherInfo()
        {
            names=names,
            filenames= filename,
            entensions=entension,
            pannhurettos=pannhuretto,
            sizes=sizes,
            md5s=md5,
            stid=infos[0].stid
        };
    }


    public void AsMovieInfo()
    {
        MovieInfoCopy temp = this as MovieInfoCopy;
    }
    public void AsLabelInfo()
    {
        LabelInfoCopy temp = this as LabelInfoCopy;
    }
    public void AsOtherInfo()
    {
        OtherInfoCopy temp = this as OtherInfoCopy;
    } 



}
