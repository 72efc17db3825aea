using System.Collections.Generic;
using RabbitSQLite;
using UnityEngine.UI;
using BralaDor;

namespace ObvaZa
{

    /// <summary>
    /// 已拥有电子书
    /// </summary>
    public class OwnedBookInfo : SQLObject
    {
        /// <summary>
        /// Hierarchy: book, chapter, section, lore point, big point, small point. Each constructor
        /// creates its child list, so the list is never null after construction. Lists and Ico
        /// carry no DataType attribute, unlike the columns.
        /// </summary>
        public Image Ico;
        /// <summary>
        /// 名称
        /// </summary>
        [DataType(SQLType.TEXT)]
        public string Name;
        /// <summary>
        /// 作者
        /// </summary>
        [DataType(SQLType.TEXT)]
        public string Author;
        /// <summary>
        /// 章节数量
        /// </summary>
        [DataType(SQLType.INTEGER)]
        public int ChapterCount;

        /// <summary>
        /// ChapterCount is stored on its own and shown as is; it is not derived from
        /// Chapters.Count.
        /// </summary>
        public List<ChapterInfo> Chapters;
        public OwnedBookInfo()
        {
            Chapters = new List<ChapterInfo>();
        }
    }

    /// <summary>
    /// 章信息
    /// </summary>
    public class ChapterInfo:SQLObject
    {
        /// <summary>
        /// 章名称
        /// </summary>
        [DataType(SQLType.TEXT)]
        public string ChapterName;
        /// <summary>
        /// 起始页
        /// </summary>
        [DataType(SQLType.INTEGER)]
        public int Page;
        public List<SectionInfo> Sections;
        public ChapterInfo()
        {
            Sections = new List<SectionInfo>();
        }
    }
    /// <summary>
    /// 节信息
    /// </summary>
    public class SectionInfo: SQLObject
    {
        /// <summary>
        /// 节名称
        /// </summary>
        [DataType(SQLType.TEXT)]
        public string SectionName;
        /// <summary>
        /// 起始页
        /// </summary>
        [DataType(SQLType.INTEGER)]
        public int Page;
        public List<LorePointInfo> LorePoints;
        public SectionInfo()
        {
            LorePoints = new List<LorePointInfo>();
        }
    }
    /// <summary>
    /// 知识点
    /// </summary>
    public class LorePointInfo : SQLObject
    {
        /// <summary>
        /// 知识点名称
        /// </summary>
        [DataType(SQLType.TEXT)]
        public string LorePointName;
        /// <summary>
        /// 起始页
        /// </summary>
        [DataType(SQLType.INTEGER)]
        public int Page;
        public List<BigPointInfo> BigPoints;
        public LorePointInfo()
        {
            BigPoints = new List<BigPointInfo>();
        }
    }

    /// <summary>
    /// 大点
    /// </summary>
    public class BigPointInfo : SQLObject
    {
        /// <summary>
        /// 大点名称
        /// </summary>
        [DataType(SQLType.TEXT)]
        public string BigPointName;
        /// <summary>
        /// 起始页
        /// </summary>
        [DataType(SQLType.INTEGER)]
        public int Page;
        public List<SmallPointInfo> SmallPoints;
        public BigPointInfo()
        {
            SmallPoints = new List<SmallPointInfo>();
        }
    }

    /// <summary>
    /// 小点
    /// </summary>
    public class SmallPointInfo : SQLObject
    {
        /// <summary>
        /// 小点名称
        /// </summary>
        [DataType(SQLType.TEXT)]
        public string SmallPointName;
        /// <summary>
        /// 起始页
        /// </summary>
        [DataType(SQLType.INTEGER)]
        public int Page;
        /// <summary>
        /// 例句
        /// </summary>
        public string WordPanel;
        public SmallPointInfo()
        {
        }
    }

}
