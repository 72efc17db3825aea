/*
 * Defines database records for a match (ID, name, start and end time as strings, and state) and
 * for the match's blocks, where each row pairs a match ID with a block ID and a block name.
 */
using UnityEngine;
using BralaDor;
using BralaDor.Hardware;
using Newtonsoft.Json;
using Mono.Data.Sqlite;
using RabbitSQLite;

namespace ObvaZa
{
    /// <summary>
    /// 比赛主体
    /// </summary>
    public class MatchInfo : SQLObject
    {
        public int ID;
        public string Name;
        public string StartTime;
        public string EndTime;
        public int State;
    }

    /// <summary>
    /// 比赛分组情况
    /// </summary>
    public class MatchBlockInfo : SQLObject
    {
        public int MatchID;
        /// <summary>
        /// 组ID
        /// </summary>
        public int BlockID;
        /// <summary>
        /// 组名
        /// </summary>
        public string BlockName;
    }
}
