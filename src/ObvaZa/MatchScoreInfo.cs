/*
 * Record of one user's score and time used on one task, as an SQLObject.
 */
using RabbitSQLite;

namespace ObvaZa
{  /// <summary>
    /// 学生大赛入榜排名分数结构表
    /// </summary>
    public class MatchScoreInfo : SQLObject
    {
        public int TaskID;
        public int Uid;
        public float Score;
        public int UseTime;//秒
    }
}
