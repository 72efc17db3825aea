/*
 * Data shapes for the post feed. They cover a paged post list with a total, the post record with
 * its attached image files, the like payload that ProducItem builds, and a paged comment list.
 * DataType attributes mark the SQL column type of the fields that carry one.
 */
using System;
using BralaDor;
using RabbitSQLite;

namespace ObvaZa
{
    public class ProducItemInfos : SQLObject
    {
        [DataType(SQLType.INTEGER)]
        public int total;
        public ProducItemInfo[] list;
    }
    public class ProducItemInfo : SQLObject
    {
        [DataType(SQLType.INTEGER)]
        public int ID;
        [DataType(SQLType.INTEGER)]
        public int Uid;
        /// <summary>
        /// Stored as an INTEGER column; ProducItem shows the man badge when true and the woman
        /// badge otherwise.
        /// </summary>
        [DataType(SQLType.INTEGER)]
        public bool Sex;
        [DataType(SQLType.TEXT)]
        public string Content;
        public DateTime CreateTime;
        //点赞
        [DataType(SQLType.INTEGER)]
        public int Good;
        [DataType(SQLType.INTEGER)]
        //分享
        public int Share;
        [DataType(SQLType.INTEGER)]
        //评论
        public int Comment;
        [DataType(SQLType.TEXT)]
        public string RealName;
        [DataType(SQLType.TEXT)]
        public string SchoolName;
        [DataType(SQLType.TEXT)]
        public string HeadPath;
        public ImageFile[] Files;
        /// <summary>
        /// ProducItem treats 1 as already liked and 2 as still likeable.
        /// </summary>
        public int isgood;
        /// <summary>
        /// A value of 1 means the viewer already follows the author; it sets the initial follow
        /// toggle.
        /// </summary>
        public int isfans;
        public bool BestNew = false;
        public bool BestHot = false;
    }
    public class ImageFile : SQLObject
    {
        [DataType(SQLType.TEXT)]
        public string Name;
        [DataType(SQLType.TEXT)]
        public string Type;
        /// <summary>
        /// MD5 followed by Type forms the file name used for both the download URL and the local
        /// cache path.
        /// </summary>
        [DataType(SQLType.TEXT)]
        public string MD5;
        [DataType(SQLType.INTEGER)]
        public int ID;
        [DataType(SQLType.INTEGER)]
        public int FileID;
    }

    public class DynamicInfo
    {
        /// <summary>
        /// ProducItem fills Did with the post ID and GoodUid with the current user's ID, and passes
        /// "good" as Type.
        /// </summary>
        public int Did;
        public int GoodUid;
        public string Type;
        public DynamicInfo(int Did, int GoodUid, string Type)
        {
            this.Did = Did;
            this.GoodUid = GoodUid;
            this.Type = Type;
        }
    }
    public class CommentInfos
    {
        [DataType(SQLType.INTEGER)]
        public int total;
        public DynamicCommentInfo[] list;
    }
}
