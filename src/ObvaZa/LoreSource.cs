/*
 * Three record types for tasks, knowledge points and source items. LoresrcInfo and TaskLore map
 * integer ids for task, task type and knowledge point to columns. LoresrcInfo also adds a score, a
 * class name and an in-memory dictionary. SourceInfo holds a source's ids, name and type ids, plus
 * two fields that are left out of the column mapping.
 */
using RabbitSQLite;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace ObvaZa
{
    public class LoresrcInfo : SQLTable
    {
        [DataType(SQLType.INTEGER)]
        public int Cid; //班级id
        [DataType(SQLType.INTEGER)]
        public int Uid; //创建者id
        [DataType(SQLType.INTEGER)]
        public int TaskID;//任务id
        [DataType(SQLType.INTEGER)]
        public int TaskTypeID; //任务类型
        [DataType(SQLType.INTEGER)]
        public int LorePointId; //知识点id
        [DataType(SQLType.INTEGER)]
        public int SourceTypeID; //资源类型：1：图片；2：视频 ; 3：文档 ; 4：音频
        /// <summary>
        /// Has no DataType attribute and is marked NonSerialized, so it lives only in memory. It
        /// starts as an empty dictionary, so callers can add entries without checking for null
        /// first.
        /// </summary>
        [System.NonSerialized]
        public Dictionary<int, HashSet<int>> myloreSrc = new Dictionary<int, HashSet<int>>();
        /// <summary>
        /// Stored as a REAL column and mapped to a C# float.
        /// </summary>
        [DataType(SQLType.REAL)]
        public float Score; //资源分值
        [DataType(SQLType.TEXT)]
        public string ClassName;
    }


    public class TaskLore : SQLTable
    {
        [DataType(SQLType.INTEGER)]
        public int TaskID;//任务id
        [DataType(SQLType.INTEGER)]
        public int LorePointId;
        [DataType(SQLType.INTEGER)]
        public int TaskTypeID;
        /// <summary>
        /// Has no DataType attribute, unlike the other fields in TaskLore.
        /// </summary>
        public string LoreName;
    }



    [Serializable]
    public class SourceInfo : SQLObject
    {
        [DataType(SQLType.INTEGER)]
        public int sid;
        [DataType(SQLType.INTEGER)]
        public int id;
        [DataType(SQLType.TEXT)]
        public string name;
        [DataType(SQLType.INTEGER)]
        public int tid;
        [DataType(SQLType.INTEGER)]
        public int stid;
        /// <summary>
        /// Is neither serialized nor given a DataType attribute, and defaults to false.
        /// </summary>
        [NonSerialized]
        public bool Limited;//是否限制通过
        /// <summary>
        /// Has no DataType attribute, so it is not one of the declared columns.
        /// </summary>
        public SelectSourceType select;
    }
}
