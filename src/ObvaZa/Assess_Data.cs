using UnityEngine;
using BralaDor;
using RabbitSQLite;
namespace ObvaZa
{
    /// <summary>
    /// 提交测试数据
    /// </summary>
    public class TestAssessData : SQLObject
    {
        public int LorePointID;
        public int AssessID;
        public int[] Numbers;
    }
    /// <summary>
    /// 用户完成测试上传的数据
    /// </summary>
    public class TestAssessCommitData : SQLObject
    {
        public int Uid;//用户Uid
        public int TaskID;//任务ID
        public ulong UseTime;//使用时间
        public float TotalScore;//总分
        /// <summary>
        /// Each entry carries the answer numbers for one knowledge point and assess ID pair.
        /// </summary>
        public TestAssessData[] assess;//上传的数据列表
    }
}
