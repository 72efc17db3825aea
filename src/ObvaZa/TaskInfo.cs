/*
 * PercentageInfo holds task-type, source-type and percentage rows, and also carries the full row
 * set in array. Apply filters that set to one task type and turns the matches into a
 * source-type-to-percentage lookup in rateDic. TaskInfo is a task record with helpers that parse
 * StartTime and EndTime in the "yyyy-MM-dd HH:mm:ss" form and check whether form fields are filled
 * in. GetStartTime returns a fixed fallback text when StartTime is empty or cannot be parsed.
 * IsOverTime, IsStart and IsHaveTime all compare against that same fallback text, so they share
 * one idea of "no time set".
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RabbitSQLite;
using UnityEngine;

namespace ObvaZa
{
    public class PercentageInfo : SQLObject
    {
        public int TaskTypeID;
        public int SourceTypeID;
        public float Percentage;

        /// <summary>
        /// Must be assigned before GetSrcCount or Apply is called, because both iterate it with no
        /// null check.
        /// </summary>
        [NonSerialized]
        public PercentageInfo[] array;

        /// <summary>
        /// Rebuilt by each Apply call and left null until the first one.
        /// </summary>
        [NonSerialized]
        public Dictionary<int, float> rateDic;

        public PercentageInfo()
        {

        }

        /// <summary>
        /// 计数有几个类型SourceType
        /// </summary>
        /// <param name="taskType"></param>
        /// <returns></returns>
        public int GetSrcCount(int taskType)
        {
            // Counts rows whose TaskTypeID matches, not distinct source types. For example, rows
            // (task 3, source 1), (task 3, source 1) and (task 3, source 2) give 3.
            int i = 0;
            foreach (var p in array)
            {
                if (p.TaskTypeID == taskType)
                {
                    i++;
                }
            }
            return i;
        }

        public void Apply(int TaskTypeID)
        {
            // If no row has this task type, rateDic becomes an empty dictionary rather than null.
            rateDic = GetSourceTypePercentage(GetPercentageInfoByTaskTypeID(array, TaskTypeID));
        }

        /// <summary>
        /// 获得配比数对象
        /// </summary>
        /// <param name="TaskTypeID"></param>
        /// <returns></returns>
        private PercentageInfo[] GetPercentageInfoByTaskTypeID(PercentageInfo[] infos, int TaskTypeID)
        {
            List<PercentageInfo> ps = new List<PercentageInfo>();
            foreach (var p in infos)
            {
                if (p.TaskTypeID == TaskTypeID)
                {
                    ps.Add(p);
                }
            }
            return ps.ToArray();
        }
         
        private Dictionary<int, float> GetSourceTypePercentage(PercentageInfo[] infos)
        {
            Dictionary<int, float> dic = new Dictionary<int, float>();
            foreach (var p in infos)
            {
                // When a source type repeats, the later row's percentage wins. For example,
                // (source 1, 0.3) followed by (source 1, 0.5) leaves 0.5.
                if (dic.ContainsKey(p.SourceTypeID))
                {
                    dic[p.SourceTypeID] = p.Percentage;
                }
                else
                {
                    dic.Add(p.SourceTypeID, p.Percentage);
                }
            }
            return dic;
        }
    }

    public class TaskInfo : SQLTable
    {
        public int ArtID;

        public List<int> LorePointIDs = new List<int>();

        public int LorePointID;

        public int CourseID;

        public string Dir;

        public List<TopicInfo> AssessInfos = new List<TopicInfo>();

        public int TaskID;

        public int DataSourceID;

        public int TaskType;

        public string TaskName;

        public string TaskContent;

        public int Tid;

        public int Cid;

        public string ClassName;

        public string CourseName;

        public string TeacherName;

        public string StartTime;

        public string EndTime;

        public string CreateTime;

        public int TotalSrcPoint;

        public int CurrentSrcPoint;

        public int UserCount;

        public float CurrentScore;

        public float TotalScore;

        [NonSerialized]
        public Sprite sprite;

        /// <summary>
        /// When true, IsVerify and ExamIsVerify drop their start/end time checks.
        /// </summary>
        [NonSerialized]
        public bool NoTime;

        [NonSerialized]
        public bool IsHave;

        public int MatchID;

        public int BlockID;

        public string ExamAddress;

        public string TaskTypeName;

        [NonSerialized]
        public bool IsMatch;

        [NonSerialized]
        public bool Matched;

        [NonSerialized]
        public bool MatchedTask;

        public int[] ArtIDs;

        [NonSerialized]
        public Dictionary<int, int> diclore_article = new Dictionary<int, int>();

        public int[] GetArtIDs()
        {
            List<int> ids = new List<int>();
            // Only the dictionary values go into the result, in enumeration order, and a repeated
            // value appears once per key. The ArtIDs field is not consulted here.
            foreach (var pair in diclore_article)
            {
                ids.Add(pair.Value);
            }
            return ids.ToArray();
        }

        public int DelState;

        public bool IsHaveTask()
        {
            // A task counts as existing once CreateTime is set, whatever TaskID holds.
            return !string.IsNullOrEmpty(this.CreateTime);
        }

        public bool IsHaveID()
        {
            return TaskID != 0;
        }

        public bool IsComplate()
        {
            // Plain equality, so a task with zero total and zero current points counts as
            // complete.
            return TotalSrcPoint == CurrentSrcPoint;
        }

        public bool IsOverTime()
        {
            // If StartTime is missing or cannot be parsed, the task is never overdue, even when
            // EndTime is valid.
            if (GetStartTime() == "不限时间")
            {
                return false;
            }
            bool a = false;
            DateTime d;
            // A null provider means the current culture is used. An EndTime that cannot be parsed
            // also yields false. The comparison uses local time and is strictly after.
            if (DateTime.TryParseExact(this.EndTime, "yyyy-MM-dd HH:mm:ss", null,
                    System.Globalization.DateTimeStyles.None, out d))
            {
                if (DateTime.Now.Ticks > d.Ticks)
                {
                    a = true;
                }
            }
            return a;
        }

        public bool IsHaveTime()
        {
            return GetStartTime() != "不限时间";
        }

        public string GetStartTime()
        {
            string time = GetTaskSTyleTime(this.StartTime);
            if (string.IsNullOrEmpty(time))
            {
                return "不限时间";
            }
            return time;
        }

        public string GetEndTime()
        {
            string time = GetTaskSTyleTime(this.EndTime);
            // Both branches return the same value, so an EndTime that cannot be parsed gives an
            // empty string, unlike GetStartTime's fallback text.
            if (string.IsNullOrEmpty(time))
            {
                return time;
            }
            return time;
        }

        private string GetTaskSTyleTime(string normalTime)
        {
            string c = string.Empty;
            DateTime d;
            if (DateTime.TryParseExact(normalTime, "yyyy-MM-dd HH:mm:ss", null,
                System.Globalization.DateTimeStyles.None, out d))
            {
                // The marker is spliced into the format as literal text, and HH stays in 24-hour
                // form. For example, 14:05 prints as the afternoon marker followed by 14:05.
                string b = d.Hour < 12 ? "上午" : "下午";
                c = d.ToString("yyyy.MM.dd " + b + " HH:mm");
            }
            return c;
        }

        public bool IsVerify()
        {
            // The regular form needs name, content, both times and course name. NoTime relaxes the
            // check to name and content only.
            bool a = !string.IsNullOrEmpty(this.TaskName) && !string.IsNullOrEmpty(this.TaskContent);

            bool b = !string.IsNullOrEmpty(this.StartTime) && !string.IsNullOrEmpty(this.EndTime) &&
                !string.IsNullOrEmpty(this.CourseName);
            return NoTime ? a : a && b;
        }

        public bool ExamIsVerify()
        {
            bool a = !string.IsNullOrEmpty(this.TaskName);

            // The exam form checks only the name plus both times, and does not check content or
            // course name.
            bool b = !string.IsNullOrEmpty(this.StartTime) && !string.IsNullOrEmpty(this.EndTime);
            return NoTime ? a : a && b;
        }

        public bool IsStart()
        {
            // Same rules as IsOverTime, but applied to StartTime: true only once the current local
            // time is past a parseable start.
            if (GetStartTime() == "不限时间")
            {
                return false;
            }
            bool a = false;
            DateTime d;
            if (DateTime.TryParseExact(this.StartTime, "yyyy-MM-dd HH:mm:ss", null,
                    System.Globalization.DateTimeStyles.None, out d))
            {
                if (DateTime.Now.Ticks > d.Ticks)
                {
                    a = true;
                }
            }
            return a;
        }

        public TaskInfo[] course;

        public TaskInfo[] lores;

        public bool IsAritcleTask()
        {
            // TaskRankView uses this to decide whether to rank from local data or to query the
            // server.
            return ArtIDs != null && ArtIDs.Length > 0;
        }
    }
}
