/*
 * Five column-mapped record types for per-task statistics, each keyed by task, user or class ids.
 * They cover point and score progress, time spent per task, assessment entries, assessment
 * answers, and time spent per knowledge point. None of them has methods; they only describe the
 * shape of a row.
 */
using RabbitSQLite;
namespace ObvaZa
{
    public class TableInfo:SQLTable
    {
        [DataType(SQLType.INTEGER)]
        public int TaskID;
        [DataType(SQLType.INTEGER)]
        public int Uid;
        [DataType(SQLType.INTEGER)]
        public int Cid;
        [DataType(SQLType.TEXT)]
        public string ClassName;
        [DataType(SQLType.INTEGER)]
        public int  TotalSrcPoint;//总源点数
        [DataType(SQLType.INTEGER)]
        public int CurrentSrcPoint;//当前源点数
        /// <summary>
        /// The field is a C# float, and its column attribute is INTEGER.
        /// </summary>
        [DataType(SQLType.INTEGER)]
        public float CurrentScore;//当前任务评估分
    }



    public class TaskTimeInfo:SQLTable
    {
        [DataType(SQLType.INTEGER)]
        public int TaskID;
        [DataType(SQLType.INTEGER)]
        public int Uid;
        [DataType(SQLType.INTEGER)]
        public int Cid;
        /// <summary>
        /// A long here, whereas TaskLoreUseTimeInfo.UseTime is an int.
        /// </summary>
        [DataType(SQLType.INTEGER)]
        public long UseTime;
    }



    public class TaskAssessInfo:SQLTable
    {
        [DataType(SQLType.INTEGER)]
        public int  TaskID;
        [DataType(SQLType.INTEGER)]
        public int Uid;
        [DataType(SQLType.INTEGER)]
        public int Cid;
        [DataType(SQLType.INTEGER)]
        public int Aid;
        [DataType(SQLType.INTEGER)]
        public int Number;
    }



    /// <summary>
    /// Carries only Aid and Number. TaskAssessInfo holds the same two fields next to its task, user
    /// and class ids.
    /// </summary>
    public class TaskAssessAnswerInfo:SQLTable
    {
        [DataType(SQLType.INTEGER)]
        public int Aid;
        [DataType(SQLType.INTEGER)]
        public int Number;

    }

    public class TaskLoreUseTimeInfo : SQLTable
    {
        [DataType(SQLType.INTEGER)]
        public int Uid;
        [DataType(SQLType.INTEGER)]
        public int TaskID;
        /// <summary>
        /// Named LorePoint here, whereas the records in LoreSource.cs call the same kind of id
        /// LorePointId.
        /// </summary>
        [DataType(SQLType.INTEGER)]
        public int LorePoint;
        [DataType(SQLType.INTEGER)]
        public int UseTime;
    }
}
