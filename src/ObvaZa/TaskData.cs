using System;
using System.Collections.Generic;
using RabbitSQLite;

namespace ObvaZa
{
    /// <summary>
    /// A task as the teacher makes, copies and sends it (posted as JSON).
    /// </summary>
    [Serializable]
    public class NewTaskInfo : SQLObject
    {
        public int TaskID;
        public int Tid;
        public int TaskType;
        public int DataSourceID;
        public string TaskName;
        public string TaskContent;
        public string StartTime;
        public string EndTime;
        public string TeacherName;
        public List<TaskLorePointInfo> LorePointID = new List<TaskLorePointInfo>();
        public List<TaskCourseInfo> CourseIDs = new List<TaskCourseInfo>();
        public TaskInfo[] course;
        public TaskInfo[] lores;
        [NonSerialized]
        public bool NoTime;

        public bool IsHaveID()
        {
            return TaskID != 0;
        }
    }

    /// <summary>
    /// A course of a new task; dir is the course's type.
    /// </summary>
    [Serializable]
    public class TaskCourseInfo : SQLObject
    {
        public int courseid;
        public string dir;
    }

    /// <summary>
    /// The task list filter; ids are comma-joined, times "yyyy-MM-dd HH:mm".
    /// </summary>
    [Serializable]
    public class QuiryTaskInfo : SQLObject
    {
        public string uid;
        public IdentityType type;
        public string gid;
        public string cids;
        public string mids;
        public string coids;
        public string starttime;
        public string endtime;
        public string tasktypes;
    }

    /// <summary>
    /// A student's row in an article task's ranking.
    /// </summary>
    [Serializable]
    public class TaskStuInfo : SQLObject
    {
        public int Uid;
        public int Cid;
        public string ClassName;
        public string RealName;
        public float Score;
        public float UseTime;
    }

    /// <summary>
    /// A task of a class with its number of lore points.
    /// </summary>
    [Serializable]
    public class ClassTaskInfo : SQLObject
    {
        public int TaskID;
        public int TaskType;
        public int LoreNumber;
    }

    /// <summary>
    /// Answer of taskavgcrate; no caller reads a field of it yet.
    /// </summary>
    [Serializable]
    public class TaskAvgcrateInfo : SQLObject
    {
    }

    /// <summary>
    /// Correct (CRNUM) and asked (ASSNUM) answers on one lore point.
    /// </summary>
    [Serializable]
    public class TaskLoreRateInfo : SQLObject
    {
        public int LOREID;
        public int CRNUM;
        public int ASSNUM;
    }

    /// <summary>
    /// Correct (CRNUM) and asked (ASSNUM) answers of one user.
    /// </summary>
    [Serializable]
    public class TaskRateInfo : SQLObject
    {
        public int UID;
        public int CRNUM;
        public int ASSNUM;
    }

    /// <summary>
    /// A task with its classes, articles and finish rate as text ("75%").
    /// </summary>
    [Serializable]
    public class TeacherTaskDetailsInfo : SQLObject
    {
        public TaskInfo data;
        public ClassInfo[] @class;
        public ArticleInfo[] article;
        public string taskfinishcrate;
    }

    /// <summary>
    /// One study record of a user on a lore point; Kind "rabbit-assess" is an assessment.
    /// </summary>
    [Serializable]
    public class TempUserData : SQLObject
    {
        public int Uid;
        public int Cid;
        public int LoreID;
        public string Kind;
        public float UseTime;
        /// <summary>
        /// Studies of the lore point (gettasklorenumber).
        /// </summary>
        public int LoreStudyNumber;
    }

    /// <summary>
    /// How many contents (Total) a lore point of a task has.
    /// </summary>
    [Serializable]
    public class ContentCountInfo : SQLObject
    {
        public int LoreID;
        public int Total;
    }

    /// <summary>
    /// What the task ranking and lore pages share: the rankings, the students per class and lore
    /// point, and the class names by class id.
    /// </summary>
    public class TaskNormalData : SQLObject
    {
        public int cid;
        public string taskName;
        public int lorePoints;
        public TaskItemType type;
        public Dictionary<int, string> ClassName;
        public Dictionary<int, HashSet<int>> CSinfo;
        public Dictionary<int, int> StudentTaskUseTime;
        public Dictionary<int, HashSet<int>> LoreStudent;
        public Dictionary<int, Dictionary<int, float>> StudentLorePointAccuracy;
        public HashSet<int> All;
        public HashSet<int> Complete;
        public List<LayerTree> Layer;
        public DataProcessor dp;
        public RankInfo[] rankTotal;
        public RankInfo[] compeleteStudent;
        public RankInfo[] studyStudent;
        public TaskStuInfo[] rankDatas;

        /// <summary>
        /// ClassName becomes the class names by class id.
        /// </summary>
        public void SetClassName(Dictionary<int, ClassInfo> classes)
        {
            ClassName = new Dictionary<int, string>();
            foreach (var item in classes)
            {
                ClassName.Add(item.Key, item.Value.ClassName);
            }
        }
    }
}
