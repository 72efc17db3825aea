/*
 * MatchArticleInfos carries one page of articles together with the total count across all pages.
 * MatchArticleInfo is a single article record, and several of its fields carry SQL column types.
 */
using RabbitSQLite;
using System;

namespace ObvaZa
{
    public class MatchArticleInfos
    {
        /// <summary>
        /// Item count across all pages; the view divides it by 10 to get the page count.
        /// </summary>
        public int total;
        /// <summary>
        /// Holds the current page's items only.
        /// </summary>
        public MatchArticleInfo[] list;
    }
    public class MatchArticleInfo : SQLObject
    {
        public int Sid;

        public int LookNumber;

        public string PID;
        public string BlockID;

        [DataType(SQLType.TEXT)]
        public String Title;
        [DataType(SQLType.TEXT)]
        public String RealName;
        [DataType(SQLType.TEXT)]
        public String Type;
        [DataType(SQLType.TEXT)]
        public String MD5;
        [DataType(SQLType.INTEGER)]
        public int ComStatus;
        public String ApplyTime;
        [DataType(SQLType.INTEGER)]
        public int ArtID;
        [DataType(SQLType.TEXT)]
        public String Article;
        [DataType(SQLType.TEXT)]
        public String SchoolName;
        [DataType(SQLType.INTEGER)]
        public int CommentNumber;
        [DataType(SQLType.INTEGER)]
        public int RecomNumber;
        [DataType(SQLType.INTEGER)]
        public int GoodNumber;
        [DataType(SQLType.TEXT)]
        public String BlockName;
        [DataType(SQLType.INTEGER)]
        public int ApplyState;
        [DataType(SQLType.INTEGER)]
        public int isfans;

        [DataType(SQLType.INTEGER)]
        public int Uid;
        public int isgood;
        /// <summary>
        /// Set by the view on the first three items of page 1 for the "new" and "hot" orders
        /// respectively.
        /// </summary>
        public bool BestNew;
        public bool BestHot;
    }
}
