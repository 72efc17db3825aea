/*
 * Builds one common image-entry record from four kinds of input: labels, movies, other files and
 * raw sources. Each static factory copies the shared fields (stid, tid, name, author, createtime)
 * and sets imagetype to mark where the entry came from. Each kind derives filename in its own way:
 * the label's first image, the movie filename plus ".png", the other record's joined filenames
 * string as it is, or the first file's MD5 followed by its Type. Of these factories, only
 * MovieToImage and SourceToImage copy look.
 */
using System;
using UnityEngine; 
using RabbitSQLite;
namespace ObvaZa
{
    public class ImageInfo : SQLObject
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
        public string createtime;

        [DataType(SQLType.TEXT)]
        public string info;

        [DataType(SQLType.TEXT)]
        public string name;

        [DataType(SQLType.INTEGER)]
        public int look;
        [DataType(SQLType.INTEGER)]
        public int good;

        [DataType(SQLType.TEXT)]
        public string author;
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
        /// Has no DataType attribute. Each factory below sets it to tag the origin of the entry.
        /// </summary>
        public BralaDor.Config.SoueceType imagetype;

        /// <summary>
        /// Copies the name, info and createtime fields straight across. author comes from the
        /// label's sakka.
        /// </summary>
        public static ImageInfo LabelToImage(LabelInfo info)
        {
            ImageInfo image = new ImageInfo();

            // GetLabelImage splits filenames again on every call, so this check and the next line
            // each split the string. The method fills every slot with a new SourceImage, so the
            // element it returns is not null.
            if (info.GetLabelImage(0) != null)
            {
                image.filename = info.GetLabelImage(0).filename;
            }
            else
            {
                image.filename = string.Empty;
            }
            image.stid = info.stid;

            image.tid = info.tid;
            image.name = info.name;
            image.info = info.info;
            image.createtime = info.createtime;
            image.author = info.sakka;
            image.imagetype = BralaDor.Config.SoueceType.imageIco;
            return image;
        }

        /// <summary>
        /// Appends ".png" to the movie filename. For example, "ab12" becomes "ab12.png".
        /// pannhuretto becomes info and zikan becomes createtime.
        /// </summary>
        public static ImageInfo MovieToImage(MovieInfo info)
        {
            return new ImageInfo()
            {
                filename = info.filename+".png",
                stid=info.stid,
                tid = info.tid,
                name = info.movname,
                info = info.pannhuretto,
                createtime = info.zikan,
                author = info.sakka,
                look = info.look,
                imagetype = BralaDor.Config.SoueceType.movieIco

            };
        }

        /// <summary>
        /// Copies the comma-joined filenames, entensions and md5s strings unchanged. An entry made
        /// from two files therefore holds a value such as "a.doc,b.xls" in filename.
        /// </summary>
        public static ImageInfo OtherToImage(OtherInfo info)
        {
            return new ImageInfo()
            {
                filename = info.filenames,
                stid=info.stid,
                tid = info.tid,
                name = info.name,
                info = info.names,
                createtime = info.createtime,
                author = info.sakka,
                entension =info.entensions,
                imagetype = BralaDor.Config.SoueceType.other,
                md5=info.md5s
            };
        }

        /// <summary>
        /// filename is the first file's MD5 followed by its Type. For example, MD5 "ab12" with Type
        /// ".mp4" gives "ab12.mp4". source.file must hold at least one element, or indexing file[0]
        /// throws. Entries from this method get the same movieIco tag as MovieToImage.
        /// </summary>
        public static ImageInfo SourceToImage(SourcesInfo source)
        {
            return new ImageInfo()
            {
                filename = source.file[0].MD5+source.file[0].Type,
                stid=source.stid,
                tid = source.tid,
                name = source.sourceName,
                info = source.pannhuretto,
                createtime = source.zikan,
                author = source.sakka,
                look=source.look,
                imagetype= BralaDor.Config.SoueceType.movieIco
            };
        }
    }
}
