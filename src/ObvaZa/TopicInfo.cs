/*
 * Holds question data for building tasks. TopicInfo pairs an assessment ID with a type, a
 * knowledge point and a score. ExTypeInfo describes a question selection: isRandom chooses between
 * drawing Amount questions of one type from TopicRound and using TopicRound plus each entry in
 * lst's SelectedTopics.
 */
using System.Collections.Generic;
using UnityEngine;
using BralaDor;
using BralaDor.Hardware;
using Newtonsoft.Json;
using Mono.Data.Sqlite;
using RabbitSQLite;

namespace ObvaZa
{
    public class TopicInfo : SQLObject
    {
        public int AssessID;
        public int TypeID;
        public int LoreID;
        public float Score;
    }

    public class ExTypeInfo : SQLObject
    {
        public List<int> id0;
        public List<int> id1;
        public int type;
        public int Amount;
        public float Score;
        public List<ExTypeInfo> infos;

        /// <summary>
        /// 存储考核知识点下不同题型的题目
        /// </summary>
        public Dictionary<int, List<TopicInfo>> dicTopic;

        /// <summary>
        /// 存储考核知识点下不同知识点分支的题型
        /// </summary>
        public List<LayerTree> ExamRound;

        /// <summary>
        /// 存储单次考核知识点分支下不同题型的题目
        /// </summary>
        public List<TopicInfo> TopicRound;

        public bool isRandom;

        public List<ExTypeInfo> lst;
        public List<TopicInfo> SelectedTopics;

        public List<LayerTree> SelectedID1;
    }
}
