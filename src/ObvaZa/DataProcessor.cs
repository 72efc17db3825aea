/*
 * Turns task results into per-student and per-class statistics, then builds chart widgets from
 * them. For a test, TestRankHandle stores scores and class membership through RankHandle and calls
 * TestTimeHandle. TestTimeHandle then calls TestTaskDataHandle, which chains three server requests
 * and raises Finished once every student's answers have come back. For a normal task,
 * NormalTaskDataHandle fetches the task's lore points and works from lore-point source records,
 * then invokes its optional callback. Results live in dictionaries on the instance, keyed by
 * student Uid or class Cid. The Add… table methods only read them, so they belong after the
 * matching handler has completed.
 */
using System.Collections.Generic;
using System.Linq;
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace ObvaZa
{
    /// <summary>
    /// Holds the statistics state for one task's results. The constructor only stores parentView,
    /// which each table method passes to the widget it creates.
    /// </summary>
    public class DataProcessor
    {
        private BralaDor.View parentView;

        public DataProcessor(BralaDor.View parentView)
        {
            this.parentView = parentView;
        }

        /// <summary>
        /// Uids of students who gave no answer: a TotalScore of exactly 0 in RankHandle, or no
        /// answered assessment in TestTaskDataHandle, which first replaces this set with a new one.
        /// </summary>
        public HashSet<int> NoAnswer = new HashSet<int>();
        /// <summary>
        /// Every Uid seen in rank data. TestTaskDataHandle sends one answer request per entry and
        /// compares its count against finished callbacks.
        /// </summary>
        public HashSet<int> AllStudent = new HashSet<int>();
        /// <summary>
        /// Uids judged to have finished the task. In the normal path that means at least
        /// taskSourcePoint source records; in the test path it means an answer to every assessment.
        /// </summary>
        public HashSet<int> OneComplete = new HashSet<int>();

        /// <summary>
        /// Task ID to the lore-point IDs the task covers.
        /// </summary>
        public Dictionary<int, HashSet<int>> TaskLores = new Dictionary<int, HashSet<int>>();
        /// <summary>
        /// Task type ID to the source type IDs listed for it in UserMger.Ins.percentage.
        /// </summary>
        public Dictionary<int, HashSet<int>> TaskTypeSources = new Dictionary<int, HashSet<int>>();

        /// <summary>
        /// Lore-point ID to the Uids that have records or answers on it.
        /// </summary>
        public Dictionary<int, HashSet<int>> LoreStudent = new Dictionary<int, HashSet<int>>();
        /// <summary>
        /// Class Cid to its students' Uids; its set sizes are the divisors for the per-class
        /// averages below.
        /// </summary>
        public Dictionary<int, HashSet<int>> DicClassStudent = new Dictionary<int, HashSet<int>>();

        /// <summary>
        /// One entry per lore source record, replaced with a new list in each NormalTaskDataHandle
        /// callback.
        /// </summary>
        public List<StudentStudy> Students = new List<StudentStudy>();

        /// <summary>
        /// Uid to total score. The first value stored for a Uid is kept and later ones are ignored.
        /// </summary>
        public Dictionary<int, float> StudentScore = new Dictionary<int, float>();
        /// <summary>
        /// Uid to the largest UseTime reported for that student.
        /// </summary>
        public Dictionary<int, int> StudentTaskUseTime = new Dictionary<int, int>();
        /// <summary>
        /// Uid to the number of source records the student has, counted across all classes.
        /// </summary>
        public Dictionary<int, int> StudentSourcePoint = new Dictionary<int, int>();
        /// <summary>
        /// Uid to task accuracy: the mean of per-lore accuracy for normal tasks, or the share of
        /// correctly answered assessments for tests.
        /// </summary>
        public Dictionary<int, float> StudentTaskAccuracy = new Dictionary<int, float>();
        /// <summary>
        /// Uid to the lore points the student has completed.
        /// </summary>
        public Dictionary<int, HashSet<int>> StudentCompleteLorePoint = new Dictionary<int, HashSet<int>>();
        public Dictionary<int, Dictionary<int, float>> StudentLorePointScore = new Dictionary<int, Dictionary<int, float>>();
        /// <summary>
        /// Uid to lore point to accuracy: score divided by 10 in the normal path, or summed
        /// fractions of correct assessments in the test path.
        /// </summary>
        public Dictionary<int, Dictionary<int, float>> StudentLorePointAccuracy = new Dictionary<int, Dictionary<int, float>>();
        /// <summary>
        /// Uid to lore point to the distinct source type IDs the student used there.
        /// </summary>
        public Dictionary<int, Dictionary<int, HashSet<int>>> StudentSourcesInPoint = new Dictionary<int, Dictionary<int, HashSet<int>>>();

        /// <summary>
        /// Cid to the summed UseTime of its students.
        /// </summary>
        public Dictionary<int, int> ClassUseTime = new Dictionary<int, int>();
        /// <summary>
        /// Cid to the summed score of its students, not an average; the score table divides by
        /// class size.
        /// </summary>
        public Dictionary<int, float> ClassScore = new Dictionary<int, float>();
        /// <summary>
        /// Largest UseTime over all time records; it starts at 0.
        /// </summary>
        public int MaxUseTime;
        public Dictionary<int, string> ClassName = new Dictionary<int, string>();
        /// <summary>
        /// Cid to the best single-student total in the class, or 0 when no total is above 0.
        /// </summary>
        public Dictionary<int, float> ClassHeighest = new Dictionary<int, float>();
        public Dictionary<int, int> ClassStudyLorePoint = new Dictionary<int, int>();
        /// <summary>
        /// Cid to class accuracy. The test path accumulates each student's accuracy here, and
        /// AddTestTaskCorrectTable divides by class size.
        /// </summary>
        public Dictionary<int, float> ClassTaskAccuracy = new Dictionary<int, float>();
        public Dictionary<int, int> ClassLorePointComplete = new Dictionary<int, int>();
        /// <summary>
        /// Cid to the members of OneComplete who belong to that class.
        /// </summary>
        public Dictionary<int, HashSet<int>> ClassComplete = new Dictionary<int, HashSet<int>>();
        /// <summary>
        /// Cid to that class's StudentStudy records.
        /// </summary>
        public Dictionary<int, List<StudentStudy>> ClassContainInfo = new Dictionary<int, List<StudentStudy>>();
        public Dictionary<int, Dictionary<int, int>> ClassStudentSources = new Dictionary<int, Dictionary<int, int>>();
        public Dictionary<int, Dictionary<int, Dictionary<int, float>>> ClassStudentLorePointScore = new Dictionary<int, Dictionary<int, Dictionary<int, float>>>();
        public Dictionary<int, Dictionary<int, float>> ClassStudentScore = new Dictionary<int, Dictionary<int, float>>();
        /// <summary>
        /// The rank array most recently passed to RankHandle.
        /// </summary>
        public RankInfo[] Rank;

        /// <summary>
        /// Source records a student needs to count as complete: required source types for the task
        /// type times lore points in the task, e.g. 3 × 4 = 12.
        /// </summary>
        public int taskSourcePoint;
        /// <summary>
        /// Number of lore points in the current task, used as the divisor for normal-task accuracy.
        /// </summary>
        public int Curlore;
        /// <summary>
        /// Sum of the Score of every assessment in the test, passed to the score table.
        /// </summary>
        public float TestTaskScore;

        /// <summary>
        /// Raised once, after every student's test answers have been processed.
        /// </summary>
        public UnityAction Finished;

        /// <summary>
        /// Uid to the first RankInfo seen for it in TestRankHandle.
        /// </summary>
        public Dictionary<int, RankInfo> dicTestScore = new Dictionary<int, RankInfo>();
        /// <summary>
        /// Class to Uid to the student's running source-record count, captured at that student's
        /// first record in the class.
        /// </summary>
        public Dictionary<int, Dictionary<int, int>> class_StudentSourcePoint = new Dictionary<int, Dictionary<int, int>>();
        public Dictionary<int, int> studentCompleteSourcePoint = new Dictionary<int, int>();
        public Dictionary<int, float> studentCompleteAccuray = new Dictionary<int, float>();
        public Dictionary<int, float> classCompleteAccuray = new Dictionary<int, float>();
        /// <summary>
        /// Lore-point ID (an assessment's Tid) to the IDs of the assessments filed under it.
        /// </summary>
        public Dictionary<int, HashSet<int>> loreAssess = new Dictionary<int, HashSet<int>>();
        /// <summary>
        /// Assessment ID to its info. The option array in it marks which options are correct.
        /// </summary>
        private Dictionary<int, AssessInfo> rightAnswer = new Dictionary<int, AssessInfo>();
        private Dictionary<int, int> userRightNum = new Dictionary<int, int>();
        /// <summary>
        /// Assessment ID to the option numbers chosen by the student currently being processed;
        /// replaced in each answer callback.
        /// </summary>
        private Dictionary<int, List<int>> AssessNumbers = new Dictionary<int, List<int>>();
        private Dictionary<int, AssessInfo> dicAssessInfos = new Dictionary<int, AssessInfo>();
        public TaskInfo t;
        /// <summary>
        /// Task given to TestRankHandle. TestTimeHandle passes it on to TestTaskDataHandle.
        /// </summary>
        private TaskInfo task;

        /// <summary>
        /// Entry point for a test task. Scores are stored per Uid before RankHandle builds class
        /// membership, and class totals come after it because they iterate DicClassStudent.
        /// ClassScore and ClassHeighest are filled with Add, so they must not already hold these
        /// classes or an ArgumentException is thrown. It ends by handing off to TestTimeHandle,
        /// which starts the asynchronous answer processing.
        /// </summary>
        public void TestRankHandle(RankInfo[] infos, TaskInfo task, ExaminationTimeInfo[] timeInfos)
        {
            this.task = task;
            foreach (var item in infos)
            {
                if (!StudentScore.ContainsKey(item.Uid))
                {
                    StudentScore.Add(item.Uid, item.TotalScore);
                }
                if (!dicTestScore.ContainsKey(item.Uid))
                {
                    dicTestScore.Add(item.Uid, item);
                }
            }
            RankHandle(infos);
            // Computes the class total and class best from rank scores, e.g. 60, 90 and 75 give
            // 225 and 90. Because h starts at 0, a class whose students are all missing from rank
            // data gets 0 for both.
            foreach (var item in DicClassStudent)
            {
                ClassScore.Add(item.Key, 0);
                float h = 0;
                foreach (var item1 in item.Value)
                {
                    if (dicTestScore.ContainsKey(item1))
                    {
                        ClassScore[item.Key] += dicTestScore[item1].TotalScore;
                        if (dicTestScore[item1].TotalScore > h)
                        {
                            h = dicTestScore[item1].TotalScore;
                        }
                    }
                }
                ClassHeighest.Add(item.Key, h);
            }

            TestTimeHandle(timeInfos);
        }


        /// <summary>
        /// Registers every ranked student, marks zero-score students as unanswered, groups Uids by
        /// Cid and keeps the first class name seen for each Cid. The optional callback runs
        /// synchronously at the end.
        /// </summary>
        public void RankHandle(RankInfo[] datas, UnityAction rankHandle = null)
        {
            Rank = datas;
            foreach (var item in datas)
            {
                AllStudent.Add(item.Uid);
                if (item.TotalScore == 0)
                {
                    NoAnswer.Add(item.Uid);
                }
                if (!DicClassStudent.ContainsKey(item.Cid))
                {
                    DicClassStudent.Add(item.Cid, new HashSet<int>());
                    DicClassStudent[item.Cid].Add(item.Uid);
                }
                else
                {
                    DicClassStudent[item.Cid].Add(item.Uid);
                }
                if (!ClassName.ContainsKey(item.Cid))
                {
                    ClassName.Add(item.Cid, item.ClassName);
                }
            }
            Debug.LogError(AllStudent);
            if (rankHandle != null)
            {
                rankHandle();
            }
        }
        /// <summary>
        /// Normal-task path. All the work happens inside the GetTaskLore callback, so none of these
        /// fields are filled when the method returns; normalHandle signals completion. The TaskInfo
        /// comes from dm, not from the task field used by the test path.
        /// </summary>
        public void NormalTaskDataHandle(LoresrcInfo[] LoreInfo, DataModel dm, UnityAction normalHandle = null)
        {
            Debug.Log(dm.GetData<LoreSourceInfo>() + string.Empty + dm.GetData<LoreSourceInfo>().array);
            TaskInfo t = dm.GetData<TaskInfo>();
            BralaDor.Controller.Call<Routes>().GetTaskLore((lores) =>
            {
                foreach (var item in lores)
                {
                    if (!TaskLores.ContainsKey(item.TaskID))
                    {
                        TaskLores.Add(item.TaskID, new HashSet<int>());

                        TaskLores[item.TaskID].Add(item.LorePointId);
                    }
                    else
                    {
                        TaskLores[item.TaskID].Add(item.LorePointId);
                    }
                }
                // taskSourcePoint and Curlore are only set when percentage is present. Otherwise
                // they keep their earlier values, which are 0 on a new instance; then every
                // student with a record passes the completion test, and the float accuracy
                // division yields Infinity or NaN.
                if (UserMger.Ins.percentage != null)
                {
                    foreach (var item in UserMger.Ins.percentage)
                    {
                        if (!TaskTypeSources.ContainsKey(item.TaskTypeID))
                        {
                            TaskTypeSources.Add(item.TaskTypeID, new HashSet<int>());
                            TaskTypeSources[item.TaskTypeID].Add(item.SourceTypeID);
                        }
                        else
                        {
                            TaskTypeSources[item.TaskTypeID].Add(item.SourceTypeID);
                        }
                    }
                    // These indexers throw KeyNotFoundException if the task's type or ID has no
                    // entry.
                    taskSourcePoint = TaskTypeSources[t.TaskType].Count * TaskLores[t.TaskID].Count;
                    Curlore = TaskLores[t.TaskID].Count;
                }
                // Type 7 is mapped to 6 only after taskSourcePoint was computed, so just the
                // source-type lookup in the deferred block below uses type 6.
                if (t.TaskType == 7)
                {
                    t.TaskType = 6;
                }
                Students = new List<StudentStudy>();
                foreach (var item in LoreInfo)
                {

                    if (!LoreStudent.ContainsKey(item.LorePointId))
                    {
                        LoreStudent.Add(item.LorePointId, new HashSet<int>());
                        LoreStudent[item.LorePointId].Add(item.Uid);
                    }
                    else
                    {
                        LoreStudent[item.LorePointId].Add(item.Uid);
                    }
                    // Builds one StudentStudy per record. Contains depends on StudentStudy's
                    // equality to drop duplicates.
                    StudentStudy student = new StudentStudy();
                    student.Uid = item.Uid;
                    student.LorePoint = item.LorePointId;
                    student.SourceTypeID = item.SourceTypeID;
                    student.Score = item.Score;
                    student.Cid = item.Cid;
                    if (!Students.Contains(student))
                    {
                        Students.Add(student);
                    }
                }
                foreach (var item in Students)
                {
                    if (!ClassContainInfo.ContainsKey(item.Cid))
                    {
                        ClassContainInfo.Add(item.Cid, new List<StudentStudy>());
                        ClassContainInfo[item.Cid].Add(item);
                    }
                    else
                    {
                        ClassContainInfo[item.Cid].Add(item);
                    }
                }
                // Builds, for each class, Uid to lore point to summed score, so several records on
                // the same lore point add up.
                foreach (var item in ClassContainInfo)
                {
                    Dictionary<int, Dictionary<int, float>> h = new Dictionary<int, Dictionary<int, float>>();
                    foreach (var item1 in item.Value)
                    {
                        if (!h.ContainsKey(item1.Uid))
                        {
                            h.Add(item1.Uid, new Dictionary<int, float>());
                            h[item1.Uid].Add(item1.LorePoint, item1.Score);
                        }
                        else if (!h[item1.Uid].ContainsKey(item1.LorePoint))
                        {
                            h[item1.Uid].Add(item1.LorePoint, item1.Score);
                        }
                        else
                        {
                            h[item1.Uid][item1.LorePoint] += item1.Score;
                        }
                    }
                    ClassStudentLorePointScore.Add(item.Key, h);
                }
                // Flattens the map to Uid to lore-point scores. If a Uid occurs in more than one
                // class, the first class's map is kept.
                foreach (var item in ClassStudentLorePointScore)
                {
                    foreach (var item1 in item.Value)
                    {
                        if (!StudentLorePointScore.ContainsKey(item1.Key))
                        {
                            StudentLorePointScore.Add(item1.Key, item1.Value);
                        }
                    }

                }
                // Per-lore accuracy is the summed score divided by 10, e.g. 7 becomes 0.7.
                foreach (var item in StudentLorePointScore)
                {
                    foreach (var item1 in item.Value)
                    {
                        if (!StudentLorePointAccuracy.ContainsKey(item.Key))
                        {
                            StudentLorePointAccuracy.Add(item.Key, new Dictionary<int, float>());
                            StudentLorePointAccuracy[item.Key].Add(item1.Key, item1.Value / 10);
                        }
                        else
                        {
                            StudentLorePointAccuracy[item.Key].Add(item1.Key, item1.Value / 10);
                        }
                    }

                }
                // Divides by Curlore, not by the number of lore points the student touched, e.g.
                // 0.7 + 0.5 with Curlore 4 gives 0.3.
                foreach (var item in StudentLorePointAccuracy)
                {
                    float h = 0;
                    foreach (var item1 in item.Value)
                    {
                        h += item1.Value;
                    }
                    StudentTaskAccuracy.Add(item.Key, h / Curlore);
                }
                // h counts records per student within this class, and StudentSourcePoint counts
                // them across all classes. class_StudentSourcePoint keeps the running total at the
                // student's first record in the class, e.g. 1 for a student first seen here.
                foreach (var item in ClassContainInfo)
                {
                    class_StudentSourcePoint.Add(item.Key, new Dictionary<int, int>());
                    Dictionary<int, int> h = new Dictionary<int, int>();
                    foreach (var item1 in item.Value)
                    {
                        if (!h.ContainsKey(item1.Uid))
                        {
                            h.Add(item1.Uid, 1);
                        }
                        else
                        {
                            h[item1.Uid]++;
                        }
                        if (!StudentSourcePoint.ContainsKey(item1.Uid))
                        {
                            StudentSourcePoint.Add(item1.Uid, 1);
                        }
                        else
                        {
                            StudentSourcePoint[item1.Uid]++;
                        }
                        if (!class_StudentSourcePoint[item.Key].ContainsKey(item1.Uid))
                        {
                            class_StudentSourcePoint[item.Key].Add(item1.Uid, StudentSourcePoint[item1.Uid]);
                        }
                    }
                    ClassStudentSources.Add(item.Key, h);
                }
                // When a student appears in several classes, the first class's count is kept.
                foreach (var item in ClassStudentSources)
                {
                    foreach (var item1 in item.Value)
                    {
                        if (!studentCompleteSourcePoint.ContainsKey(item1.Key))
                        {
                            studentCompleteSourcePoint.Add(item1.Key, item1.Value);
                        }
                    }
                }
                // A student is complete once their records reach taskSourcePoint, e.g. 12 of 12.
                foreach (var item in studentCompleteSourcePoint)
                {
                    if (item.Value >= taskSourcePoint)
                    {
                        OneComplete.Add(item.Key);
                    }
                    else
                    {

                    }
                }
                UnityEngine.Debug.Log(OneComplete);
                // Classes come from DicClassStudent, so a class with no source records still gets
                // an empty set.
                foreach (var item in DicClassStudent)
                {

                    ClassComplete.Add(item.Key, new HashSet<int>());
                    foreach (var item1 in OneComplete)
                    {
                        if (item.Value.Contains(item1))
                        {
                            ClassComplete[item.Key].Add(item1);
                        }
                    }
                }
                // Collects distinct source types per student and lore point; repeats of a source
                // type collapse in the HashSet.
                foreach (var item in ClassContainInfo)
                {
                    foreach (var item1 in item.Value)
                    {
                        if (!StudentSourcesInPoint.ContainsKey(item1.Uid))
                        {
                            StudentSourcesInPoint.Add(item1.Uid, new Dictionary<int, HashSet<int>>());
                            StudentSourcesInPoint[item1.Uid].Add(item1.LorePoint, new HashSet<int>());
                            StudentSourcesInPoint[item1.Uid][item1.LorePoint].Add(item1.SourceTypeID);
                        }
                        else if (!StudentSourcesInPoint[item1.Uid].ContainsKey(item1.LorePoint))
                        {
                            StudentSourcesInPoint[item1.Uid].Add(item1.LorePoint, new HashSet<int>());
                            StudentSourcesInPoint[item1.Uid][item1.LorePoint].Add(item1.SourceTypeID);
                        }
                        else
                        {
                            StudentSourcesInPoint[item1.Uid][item1.LorePoint].Add(item1.SourceTypeID);
                        }
                    }
                }
                // Class total of lore points studied, summed over its students, e.g. students with
                // 3 and 2 lore points give 5.
                foreach (var item in DicClassStudent)
                {
                    ClassStudyLorePoint.Add(item.Key, 0);
                    foreach (var item1 in StudentSourcesInPoint)
                    {
                        if (item.Value.Contains(item1.Key))
                        {
                            ClassStudyLorePoint[item.Key] += item1.Value.Count;
                        }
                    }
                }
                // The action does not run while TaskTypeSources is empty, as it is when percentage
                // was null. A lore point counts as complete when the student's distinct source
                // types equal the count required for the task type, e.g. 3 of 3. The
                // ClassLorePointComplete loop just below reads StudentCompleteLorePoint as it
                // stands when that loop runs.
                BralaDor.RabbitUtility.YieldReturn(() => { return TaskTypeSources.Count != 0; }, () =>
                {
                    foreach (var item in StudentSourcesInPoint)
                    {
                        foreach (var item1 in item.Value)
                        {
                            if (item1.Value.Count == TaskTypeSources[t.TaskType].Count)
                            {
                                if (!StudentCompleteLorePoint.ContainsKey(item.Key))
                                {
                                    StudentCompleteLorePoint.Add(item.Key, new HashSet<int>());
                                    StudentCompleteLorePoint[item.Key].Add(item1.Key);
                                }
                                else
                                {
                                    StudentCompleteLorePoint[item.Key].Add(item1.Key);
                                }
                            }
                        }
                    }
                });
                foreach (var item in DicClassStudent)
                {
                    ClassLorePointComplete.Add(item.Key, 0);
                    foreach (var item1 in StudentCompleteLorePoint)
                    {
                        if (item.Value.Contains(item1.Key))
                        {
                            ClassLorePointComplete[item.Key] += item1.Value.Count;
                        }
                    }
                }

                // Averages student accuracies over the whole class size, so students without
                // records pull the mean down, e.g. 0.6 + 0.3 over 3 students gives 0.3.
                foreach (var item in DicClassStudent)
                {
                    float h = 0;
                    ClassTaskAccuracy.Add(item.Key, h);
                    foreach (var item1 in StudentTaskAccuracy)
                    {
                        if (item.Value.Contains(item1.Key))
                        {
                            h += item1.Value;
                        }
                    }
                    ClassTaskAccuracy[item.Key] = h / DicClassStudent[item.Key].Count;
                }
                // For each class, h sums all record scores, k totals them per student and i keeps
                // the highest student total. ClassHeighest gets a placeholder 0 that is replaced
                // at the end, and ClassScore stores the class sum h.
                foreach (var item in ClassContainInfo)
                {
                    ClassHeighest.Add(item.Key, 0);
                    float h = 0;
                    float i = 0;
                    float j = 0;
                    Dictionary<int, float> k = new Dictionary<int, float>();
                    ClassStudentScore.Add(item.Key, new Dictionary<int, float>());
                    foreach (var item1 in item.Value)
                    {
                        h += item1.Score;
                        if (!k.ContainsKey(item1.Uid))
                        {
                            k.Add(item1.Uid, item1.Score);
                        }
                        else
                        {
                            k[item1.Uid] += item1.Score;
                        }
                        if (!ClassStudentScore[item.Key].ContainsKey(item1.Uid))
                        {
                            ClassStudentScore[item.Key].Add(item1.Uid, item1.Score);
                        }
                        else
                        {
                            ClassStudentScore[item.Key][item1.Uid] += item1.Score;
                        }
                    }
                    foreach (var item1 in k)
                    {
                        i = item1.Value > i ? item1.Value : i;
                    }
                    j = h / DicClassStudent[item.Key].Count;
                    ClassScore.Add(item.Key, h);
                    ClassHeighest[item.Key] = i;
                }
                // StudentScore keeps the first class's total for a Uid and leaves existing entries
                // unchanged.
                foreach (var item in ClassStudentScore)
                {
                    foreach (var item1 in item.Value)
                    {
                        if (!StudentScore.ContainsKey(item1.Key))
                        {
                            StudentScore.Add(item1.Key, item1.Value);
                        }
                    }
                }
                if (normalHandle != null)
                {
                    normalHandle();
                }
            });
        }
        /// <summary>
        /// Test-task path, reached through TestTimeHandle. It makes three nested requests: the
        /// task's assessments, their details, then each student's chosen options. NoAnswer is
        /// replaced here, which drops the zero-score entries RankHandle added. TaskLores must not
        /// yet hold info.TaskID, because Add throws on an existing key.
        /// </summary>
        private void TestTaskDataHandle(TaskInfo info)
        {
            NoAnswer = new HashSet<int>();
            TaskLores.Add(info.TaskID, new HashSet<int>());

            BralaDor.Controller.Call<Routes>().GetTaskAssessInfos(info.TaskID, (exams) =>
            {
                List<int> assessIds = new List<int>();
                // Adds each assessment's Score to TestTaskScore, e.g. 10 assessments of 5 points
                // give 50.
                foreach (var item in exams)
                {
                    TestTaskScore += item.Score;
                    assessIds.Add(item.AssessID);
                }
                BralaDor.Controller.Call<Routes>().GetAssessInfosByIDs(assessIds.ToArray(), (infos) =>
                {
                    Debug.Log(infos);
                    // Files each assessment under its Tid as a lore point. rightAnswer.Add
                    // requires the assessment IDs to be distinct.
                    foreach (var item in infos)
                    {
                        if (!dicAssessInfos.ContainsKey(item.ID))
                        {
                            dicAssessInfos.Add(item.ID, item);
                        }
                        if (loreAssess.ContainsKey(item.Tid))
                        {
                            loreAssess[item.Tid].Add(item.ID);
                        }
                        else
                        {
                            loreAssess.Add(item.Tid, new HashSet<int>());
                            loreAssess[item.Tid].Add(item.ID);
                        }
                        TaskLores[info.TaskID].Add(item.Tid);
                        rightAnswer.Add(item.ID, item);
                        if (!TaskLores.ContainsKey(task.TaskID))
                        {
                            TaskLores[task.TaskID].Add(item.Tid);
                        }
                        else
                        {
                            TaskLores[task.TaskID].Add(item.Tid);
                        }
                    }
                    // Curlore becomes the number of distinct lore points among the assessments.
                    Curlore = loreAssess.Count;
                    int studentIndex = 0;
                    // Sends one request per student. studentIndex counts finished callbacks to
                    // detect the last one. With an empty AllStudent no request is sent, and
                    // Finished is never raised.
                    foreach (var item in AllStudent)
                    {
                        BralaDor.Controller.Call<Routes>().GetTestTaskOption(info.TaskID, item, (answers) =>
                        {
                            // z maps each answered assessment to its lore point, keeping the first
                            // row's value. AssessNumbers collects the option numbers chosen for
                            // each assessment in row order, and it is reset in every callback.
                            AssessNumbers = new Dictionary<int, List<int>>();
                            Dictionary<int, int> z = new Dictionary<int, int>();
                            Dictionary<int, bool> wrongAssessIDs = new Dictionary<int, bool>();
                            if (!StudentLorePointAccuracy.ContainsKey(item))
                            {
                                StudentLorePointAccuracy.Add(item, new Dictionary<int, float>());
                            }
                            foreach (var item1 in answers)
                            {
                                if (!z.ContainsKey(item1.AssessID))
                                {
                                    z.Add(item1.AssessID, item1.LorePointID);
                                }
                                if (AssessNumbers.ContainsKey(item1.AssessID))
                                {
                                    AssessNumbers[item1.AssessID].Add(item1.Number);

                                }
                                else
                                {
                                    AssessNumbers.Add(item1.AssessID, new List<int>());
                                    AssessNumbers[item1.AssessID].Add(item1.Number);
                                }
                            }
                            // Adds the student to every lore point they answered at least one
                            // assessment of.
                            foreach (var item1 in z)
                            {
                                if (LoreStudent.ContainsKey(item1.Value))
                                {
                                    LoreStudent[item1.Value].Add(item);
                                }
                                else
                                {
                                    LoreStudent.Add(item1.Value, new HashSet<int>());
                                    LoreStudent[item1.Value].Add(item);
                                }
                            }
                            // Add throws if this student already has an entry. A lore point is
                            // complete only when every one of its assessments was answered; e.g. a
                            // lore point with assessments 11 and 12 is skipped if only 11 was
                            // answered.
                            StudentCompleteLorePoint.Add(item, new HashSet<int>());
                            foreach (var item1 in loreAssess)
                            {
                                List<bool> h = new List<bool>();
                                foreach (var item2 in item1.Value)
                                {
                                    if (z.ContainsKey(item2))
                                    {
                                        h.Add(true);
                                    }
                                    else
                                    {
                                        h.Add(false);
                                    }
                                }
                                if (h.Contains(false))
                                {
                                    continue;
                                }
                                else
                                {
                                    if (StudentCompleteLorePoint.ContainsKey(item))
                                    {
                                        StudentCompleteLorePoint[item].Add(item1.Key);
                                    }
                                    else
                                    {
                                        StudentCompleteLorePoint.Add(item, new HashSet<int>());
                                        StudentCompleteLorePoint[item].Add(item1.Key);
                                    }
                                }
                            }
                            // Adds this student's completed lore-point count to each class that
                            // contains the student.
                            foreach (var item1 in DicClassStudent)
                            {
                                if (item1.Value.Contains(item))
                                {
                                    if (!ClassLorePointComplete.ContainsKey(item1.Key))
                                    {
                                        ClassLorePointComplete.Add(item1.Key, StudentCompleteLorePoint[item].Count);
                                    }
                                    else
                                    {
                                        ClassLorePointComplete[item1.Key] += StudentCompleteLorePoint[item].Count;
                                    }
                                }
                            }
                            //判断对错
                            int rightAssess = 0;
                            // Completion means the count of distinct answered assessments equals
                            // the task's assessment count. Zero answers marks the student as
                            // unanswered.
                            if (z.Count == exams.Length)
                            {
                                OneComplete.Add(item);
                            }
                            if (z.Count == 0)
                            {
                                NoAnswer.Add(item);
                            }
                            // Share of assessments answered, e.g. 3 of 5 gives 0.6. An empty exams
                            // array gives NaN from float division.
                            float completeRate = (float)z.Count / (float)exams.Length;
                            if (!studentCompleteAccuray.ContainsKey(item))
                            {
                                studentCompleteAccuray.Add(item, completeRate);
                            }
                            // For each answered assessment, h lists the letters of options whose
                            // Answer is nonzero, built once on the first chosen number. h1 lists
                            // the letters of the chosen numbers, with 0 as A. SequenceEqual is
                            // order-sensitive: correct options at indexes 0 and 2 give A, C, which
                            // matches chosen [0, 2] but not [2, 0].
                            foreach (var item1 in AssessNumbers)
                            {
                                List<string> h = new List<string>();
                                List<string> h1 = new List<string>();
                                int g = 0;
                                int g1 = 0;
                                foreach (var item2 in item1.Value)
                                {
                                    if (g1 == 0)
                                    {
                                        foreach (var item4 in rightAnswer[item1.Key].Array)
                                        {
                                            if (item4.Answer != 0)
                                            {
                                                h.Add(((char)(g + 65)).ToString());
                                            }
                                            g++;
                                        }
                                    }
                                    h1.Add(((char)(item2 + 65)).ToString());
                                    g1++;
                                }
                                bool hh = h.SequenceEqual(h1);
                                if (hh == true)
                                {
                                    if (!wrongAssessIDs.ContainsKey(item1.Key))
                                    {
                                        wrongAssessIDs[item1.Key] = true;
                                    }
                                    // A correct assessment adds 1 divided by its lore point's
                                    // assessment count, e.g. 3 right out of 4 gives 0.75 for that
                                    // lore point.
                                    rightAssess++;
                                    int k = dicAssessInfos[item1.Key].Tid;
                                    if (StudentLorePointAccuracy[item].ContainsKey(k))
                                    {
                                        StudentLorePointAccuracy[item][k] += 1f / loreAssess[k].Count;
                                    }
                                    else
                                    {
                                        StudentLorePointAccuracy[item].Add(k, 1f / loreAssess[k].Count);
                                    }
                                }
                                else
                                {
                                    if (!wrongAssessIDs.ContainsKey(item1.Key))
                                    {
                                        wrongAssessIDs[item1.Key] = false;
                                    }
                                }
                            }
                            userRightNum.Add(item, rightAssess);
                            // Task accuracy is correct assessments over all assessments, e.g. 4 of
                            // 5 gives 0.8; unanswered assessments count as wrong.
                            float a = ((float)rightAssess / (float)exams.Length);
                            if (rightAssess == 0)
                            {
                                StudentTaskAccuracy.Add(item, 0);
                            }
                            else
                            {
                                StudentTaskAccuracy.Add(item, a);
                            }
                            // Class accuracy and completion rates are sums over the class's
                            // students. AddTestTaskCorrectTable divides ClassTaskAccuracy by class
                            // size.
                            foreach (var key in DicClassStudent)
                            {
                                if (key.Value.Contains(item))
                                {
                                    if (ClassTaskAccuracy.ContainsKey(key.Key))
                                    {
                                        ClassTaskAccuracy[key.Key] += a;
                                    }
                                    else
                                    {
                                        ClassTaskAccuracy.Add(key.Key, a);
                                    }
                                    if (!classCompleteAccuray.ContainsKey(key.Key))
                                    {
                                        classCompleteAccuray.Add(key.Key, completeRate);
                                    }
                                    else
                                    {
                                        classCompleteAccuray[key.Key] += completeRate;
                                    }
                                }
                            }
                            // Once the last expected callback has arrived, ClassComplete is built
                            // for each class and Finished is raised during the last class. If
                            // fewer callbacks arrive than AllStudent.Count, or there are no
                            // classes, Finished is not raised.
                            studentIndex++;
                            Debug.LogError(string.Format("{0}_{1}", studentIndex, AllStudent.Count));
                            if (studentIndex == AllStudent.Count)
                            {
                                int i = 0;
                                foreach (var k in DicClassStudent)
                                {
                                    i++;
                                    ClassComplete.Add(k.Key, new HashSet<int>());
                                    foreach (var student in OneComplete)
                                    {
                                        if (k.Value.Contains(student))
                                        {
                                            ClassComplete[k.Key].Add(student);
                                        }
                                    }
                                    if (i == DicClassStudent.Count)
                                    {
                                        if (Finished != null)
                                        {
                                            Finished();
                                        }
                                    }
                                }
                            }
                        });
                    }
                });
            });
        }
        /// <summary>
        /// Keeps the overall maximum UseTime and each student's largest UseTime, e.g. records of
        /// 120 and 90 for one Uid keep 120. It then sums those per class. The next step uses the
        /// task field set by TestRankHandle, so it relies on that call having run first.
        /// </summary>
        public void TestTimeHandle(ExaminationTimeInfo[] timeInfos)
        {
            foreach (var item in timeInfos)
            {
                MaxUseTime = MaxUseTime > item.UseTime ? MaxUseTime : item.UseTime;
                if (StudentTaskUseTime.ContainsKey(item.Uid))
                {
                    StudentTaskUseTime[item.Uid] = StudentTaskUseTime[item.Uid] > item.UseTime ? StudentTaskUseTime[item.Uid] : item.UseTime;
                }
                else
                {
                    StudentTaskUseTime.Add(item.Uid, item.UseTime);
                }
            }

            foreach (var item in DicClassStudent)
            {
                // ClassUseTime.Add throws if the class already has an entry.
                ClassUseTime.Add(item.Key, 0);
                foreach (var item1 in StudentTaskUseTime)
                {
                    if (DicClassStudent[item.Key].Contains(item1.Key))
                    {
                        ClassUseTime[item.Key] += item1.Value;
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            TestTaskDataHandle(task);
        }
        /// <summary>
        /// Counts the class's students in OneComplete and in NoAnswer and shows them with the class
        /// size in a horizontal table, which is shown from the Created callback. cid must be a key
        /// of DicClassStudent.
        /// </summary>
        public void AddHorizontalTable(int cid, RectTransform content, UnityAction action)
        {
            int i = 0;
            int j = 0;
            foreach (var item in OneComplete)
            {
                if (DicClassStudent[cid].Contains(item))
                {
                    i++;
                }
            }
            foreach (var item in NoAnswer)
            {
                if (DicClassStudent[cid].Contains(item))
                {
                    j++;
                }
            }
            HorizontalTableItem table = new HorizontalTableItem(parentView, DicClassStudent[cid].Count, i, j, false);
            table.Created(content, () =>
            {
                table.Show();
            });
        }
        /// <summary>
        /// Each bar is the class's accumulated accuracy divided by its size, e.g. 2.4 over 4
        /// students gives 0.6. The overall figure averages the bars over every class in
        /// DicClassStudent, so a class without an entry adds nothing but still counts in the
        /// divisor.
        /// </summary>
        public void AddTestTaskCorrectTable(RectTransform Content, ScrollRect parentScroll)
        {
            float a = 0;
            List<SliderItemInfo> infos = new List<SliderItemInfo>();
            foreach (var item in ClassTaskAccuracy)
            {
                a += (item.Value / DicClassStudent[item.Key].Count);
                SliderItemInfo info = new SliderItemInfo();
                info.name = ClassName[item.Key];
                info.value = item.Value / DicClassStudent[item.Key].Count;
                infos.Add(info);
            }
            VerticalTableItem table = new VerticalTableItem(parentView, "班级任务平均正确率统计图", "平均正确率", "班级平均正确率", a / DicClassStudent.Keys.Count,
                infos, VerticalTableType.Test, 0, parentScroll);
            table.Created(Content, () =>
            {
                table.Show();
            });
        }
        /// <summary>
        /// Each bar is the mean use time per student in a class, e.g. 1800 over 30 students gives
        /// 60. The reference value is the mean of those bars, and MaxUseTime is passed to the table
        /// as well.
        /// </summary>
        public void AddTestTimeTable(RectTransform Content, ScrollRect parentScroll)
        {
            List<SliderItemInfo> infos = new List<SliderItemInfo>();
            float equalTime = 0;
            foreach (var item in ClassUseTime)
            {
                equalTime += (float)item.Value / (float)DicClassStudent[item.Key].Count;
                SliderItemInfo info = new SliderItemInfo();
                info.name = ClassName[item.Key];
                info.value = (float)item.Value / (float)DicClassStudent[item.Key].Count;
                infos.Add(info);
            }
            float h = equalTime / DicClassStudent.Keys.Count;
            VerticalTableItem table = new VerticalTableItem(parentView, "班级任务用时统计图", "平均用时", "班级平均用时", h, infos, VerticalTableType.TimeTalbe, MaxUseTime,parentScroll);
            table.Created(Content, () =>
            {
                table.Show();
            });
        }
        /// <summary>
        /// 测评任务分数统计
        /// </summary>
        /// <param name="Content"></param>
        /// <param name="parentScroll"></param>
        public void AddTestTaskScoreTable(RectTransform Content, ScrollRect parentScroll)
        {
            // Iterates DicClassStudent so every class gets a bar, and classes without a ClassScore
            // entry show 0. Each bar carries the class average, e.g. 450 over 6 students gives 75,
            // plus the best score, and TestTaskScore is passed along with them.
            List<DoubleSliderItemInfo> infos = new List<DoubleSliderItemInfo>();
            float avgScore = 0;
            foreach (var item in DicClassStudent)
            {
                DoubleSliderItemInfo info = new DoubleSliderItemInfo();
                if (ClassScore.ContainsKey(item.Key))
                {
                    info.classname = ClassName[item.Key];
                    info.equalValue = ClassScore[item.Key] / DicClassStudent[item.Key].Count;
                    info.heighestValue = ClassHeighest[item.Key];
                    infos.Add(info);
                    avgScore += ClassScore[item.Key] / DicClassStudent[item.Key].Count;
                }
                else
                {
                    info.classname = ClassName[item.Key];
                    info.equalValue = 0;
                    info.heighestValue = 0;
                    infos.Add(info);
                    avgScore = avgScore +=0;
                }
            }

            VerticalTableDoubleItem table = new VerticalTableDoubleItem(parentView, "班级分数统计图", "平均分数", "最高分", "班级平均分", avgScore, infos, "分",TestTaskScore, VerticalTableDoubleType.Test, parentScroll);
            table.Created(Content, () =>
            {
                table.Show();
            });
        }
        /// <summary>
        /// Each class's completion rate is the share of its students in ClassComplete, e.g. 6 of 20
        /// gives 0.3, and the reference value averages these over all classes. ClassComplete is
        /// only filled near the end of either handler, so this belongs after that.
        /// </summary>
        public void AddGeneralTaskCompleteTable(RectTransform Content, ScrollRect parentScroll)
        {
            List<SliderItemInfo> infos = new List<SliderItemInfo>();
            float aveComplete = 0;
            foreach (var item in ClassComplete)
            {
                SliderItemInfo info = new SliderItemInfo();
                info.name = ClassName[item.Key];
                info.value = (float)item.Value.Count / (float)DicClassStudent[item.Key].Count;
                aveComplete += info.value;
                infos.Add(info);
            }
            VerticalTableItem table = new VerticalTableItem(parentView, "班级任务完成率统计图", "平均完成率", "班级任务完成率", aveComplete / DicClassStudent.Keys.Count,
                infos, VerticalTableType.Normal, 0,parentScroll);
            table.Created(Content, () =>
            {
                table.Show();
            });
        }
        /// <summary>
        /// Test tasks reuse the general completion chart, since both paths fill ClassComplete.
        /// </summary>
        public void AddTestTaskCompleteTable(RectTransform Content, ScrollRect parentScroll)
        {
            AddGeneralTaskCompleteTable(Content, parentScroll);
        }
        public void ArticleTaskBasicHandle(TempUserData[] datas)
        {

        }
    }
}
