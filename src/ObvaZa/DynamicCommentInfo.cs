/*
 * Holds one comment on a community post: the author's name, sex, school and avatar, the ids tying
 * it to a community, post, user and parent comment, and the comment text. Only the fields tagged
 * with DataType carry a SQL type. CreateTime, Children, isgood and data have no tag.
 */
using System;
using RabbitSQLite;

namespace ObvaZa
{
    /// <summary>
    /// 动态评论信息类
    /// </summary>
    public class DynamicCommentInfo : SQLObject
    {
        [DataType(SQLType.TEXT)]
        public string RealName;//姓名

        [DataType(SQLType.INTEGER)]
        public int Sex;//性别 0表示男 1表示女

        [DataType(SQLType.TEXT)]
        public string SchoolName;//院校名

        [DataType(SQLType.TEXT)]
        public string HeadPath; // 头像

        [DataType(SQLType.INTEGER)]
        public int Cid;//社区ID

        [DataType(SQLType.INTEGER)]
        public int Did;//动态ID

        [DataType(SQLType.INTEGER)]
        public int Uid;//用户ID

        [DataType(SQLType.INTEGER)]
        public int ParentId;//评论的父ID

        [DataType(SQLType.TEXT)]
        public string Comment;//评论内容

        public DateTime CreateTime; // 创建时间
        
        /// <summary>
        /// Replies are held as an array of the same type, so one comment can carry a nested reply
        /// tree.
        /// </summary>
        public DynamicCommentInfo[] Children; // 子评论

        public int isgood;

        public DynamicCommentInfo data;
    }
}
