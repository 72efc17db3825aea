/*
 * Describes article comment data: a wrapper holds a container with a total count and an array of
 * comment records, and each record is an SQLObject whose DataType attributes tag its fields as
 * SQLite INTEGER or TEXT columns.
 */
using RabbitSQLite;

namespace ObvaZa
{
public class ArticleCommentInfoParent
{
	public ArticleCommentInfos infos;
}

public class ArticleCommentInfos
{
    [DataType(SQLType.INTEGER)]
    public int total;
	public ArticleCommentInfo[] data;
}

public class ArticleCommentInfo : SQLObject
{
    [DataType(SQLType. INTEGER)]
    public int CID;      //评论ID                                       
    [DataType(SQLType.INTEGER)]
    public int ArtID;        //文章ID
    [DataType(SQLType.TEXT)]
    public string Content;          //评论内容
    [DataType(SQLType.INTEGER)]
    public int ParentId;       //评论的父ID
    /// <summary>
    /// Unlike the fields around it, this one has no DataType attribute.
    /// </summary>
    public string CommentTime;         //评论时间
    [DataType(SQLType.INTEGER)]
    public int Uid;        //评论人ID
    [DataType(SQLType.TEXT)]
    public string RealName;       //评论人名称
    [DataType(SQLType.TEXT)]
    public string HeadPath;        //头像地址
    [DataType(SQLType.INTEGER)]
    public int countgood;      //点赞数
    [DataType(SQLType.TEXT)]
    public string SchoolName;       //学校名称
    [DataType(SQLType.INTEGER)]
    public int commentNumber;       //楼中楼数量
    [DataType(SQLType.INTEGER)]
    public int isGood;      //点赞1为点赞

    /// <summary>
    /// Holds another record of the same type and has no DataType attribute.
    /// </summary>
    public ArticleCommentInfo item;
}
}
