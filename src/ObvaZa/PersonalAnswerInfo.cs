/*
 * Records one user's submitted answer number for a given task, knowledge point and assessment
 * item.
 */
using UnityEngine;
using BralaDor;
using RabbitSQLite;
namespace ObvaZa
{
    /// <summary>
    /// 测试用户答案
    /// </summary>
    public class PersonalAnswerInfo : SQLObject
    {
        public int Uid;
        public int TaskID;
        public int LorePointID;//知识点
        public int AssessID;
        public int Number;//用户提交的答案
    }
}
