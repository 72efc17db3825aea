/*
 * Holds the task, user, time used and total score for a submitted exam paper.
 */
using UnityEngine;
namespace ObvaZa
{
    /// <summary>
    /// 考卷提交使用时间
    /// </summary>
    public class ExaminationTimeInfo : RabbitSQLite.SQLObject
    {
        public int TaskID;
        public int Uid;
        public int UseTime;
        public float TotalScore;
    }
}
