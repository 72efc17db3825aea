/*
 * Draws two bar charts per lore point: one for how many students studied it and one for how
 * correct they were, both scaled to an axis whose top is a student count rounded up to a multiple
 * of 5. Initialize picks the data source once: the article flag chains four server requests, a
 * ClassInfo in the data model limits counts to that class, and otherwise all students are counted.
 * Each path calls SetLabels to write the axis labels, then creates one VerticalSliderItem per lore
 * under StudyContent and another under CorrectContent. TestTaskHandle and NormalTaskHandle build
 * the same bars from the taskNormal, LayerTreeInfo and c fields instead.
 */
using System;
using System.Linq;
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;

namespace ObvaZa
{
    public class LorePointItem : ViewItem,IAutomationField
    {

        [ViewField]
        Text Text;
        [ViewField]
        RectTransform StudyContent;
        [ViewField]
        RectTransform CorrectContent;
        [ViewField]
        RectTransform StudyLeft;

        string title;
        int num;
        /// <summary>
        /// Maps a title to its lore entries; the task handlers read the entry for this item's
        /// title, and a missing title throws KeyNotFoundException.
        /// </summary>
        Dictionary<string, List<LayerTree>> LayerTreeInfo;
        TaskNormalData taskNormal;
        ClassInfo c;
        /// <summary>
        /// Students of class c counted as having studied a lore; NormalTaskHandle adds to it and
        /// uses its size as the study value.
        /// </summary>
        HashSet<int> ClassStudy = new HashSet<int>();
        /// <summary>
        /// When true, Initialize takes the ArticleTask path whatever the data model holds.
        /// </summary>
        bool article;
        public LorePointItem(string title, DataModel data,bool article = false)
        {
            this.title = title;
            this.data = data;
            this.article = article;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            Text.text = title;
            if (article)
            {
                ArticleTask();
            }
            else
            {
                    // Checked only when not an article: a ClassInfo in the data model switches to
                    // per-class counts.
                    if (data.GetData<ClassInfo>() != null)
                {
                    ClassHandle();
                }
                else
                { 
                    NormalHandle();
                }
            }
        }

        /// <summary>
        /// Each request starts inside the previous one's callback, so the labels follow the rank
        /// list and the correct bars are made only after every study bar. cid 0 is passed to each
        /// route that takes a class.
        /// </summary>
        void ArticleTask()
        {
            var task = data.GetData<TaskInfo>();
            var cid = 0;
            Controller.Call<Routes>().GetTaskStudentRank(task.TaskID, 0, cid, rankdatas =>
            {
                // Example: 12 ranked students give CeilToInt(2.4) = 3, so an axis top of 15; with
                // no ranked students the top is 0.
                var value = Mathf.CeilToInt(rankdatas.Length / 5f) * 5;
                SetLabels(value);
                Controller.Call<Routes>().GetTaskLore(task.TaskID, loresdatas =>
                {
                    Controller.Call<Routes>().GetTaskLoreNumber(task.TaskID, cid, loredatas =>
                    {
                        foreach (var lore in loresdatas)
                        {
                            var studyNumber = loredatas.Where(x => x.LoreID == lore.LorePointID);
                            if (studyNumber.Count() > 0)
                            {
                                // The study fraction is the lore's study count over the axis top,
                                // so 6 of 15 gives 0.4; a top of 0 gives 0 instead of dividing,
                                // and a lore with no count row gets an empty bar.
                                var StudySlider = new VerticalSliderItem(value > 0 ? studyNumber.First().LoreStudyNumber / (float)value : 0f, lore.Name, false, VerticalSliderType.LorePoint, value);
                                StudySlider.Created(StudyContent, StudySlider.Show);
                            }
                            else
                            {
                                var StudySlider = new VerticalSliderItem(0, lore.Name, false, VerticalSliderType.LorePoint, value);
                                StudySlider.Created(StudyContent, StudySlider.Show);
                            }
                        }

                        Controller.Call<Routes>().GetLoreAvgCrate(task.TaskID, cid, 0, infos =>
                        {
                            foreach (var lore in loresdatas)
                            {
                                // Every rate row for the lore adds its CRNUM/ASSNUM ratio, and the
                                // sum is divided by the ranked student count: rows of 3/4 and 1/2
                                // over 5 students give 1.25 / 5 = 0.25. A row with ASSNUM 0 makes
                                // the float division give Infinity or NaN.
                                var info = infos.Where(x => x.LOREID == lore.LorePointID);
                                var rate = 0f;
                                foreach (var item in info)
                                {
                                    var crate = (float)item.CRNUM / (float)item.ASSNUM;
                                    rate += crate;
                                }
                                var CorrectSlider = new VerticalSliderItem(rankdatas.Length > 0 ? rate / rankdatas.Length : 0f, lore.Name, true, VerticalSliderType.LorePoint, value);
                                CorrectSlider.Created(CorrectContent, CorrectSlider.Show);
                            }
                        });
                    });
                });
            });

            
        }

        /// <summary>
        /// Lores come from a request for all task lores and are filtered here to the current task
        /// ID; a null student array is read as empty without changing the stored data.
        /// </summary>
        void ClassHandle()
        {
            var normal = data.GetData<TaskNormalData>();
            var cinfo = data.GetData<ClassInfo>();
            Controller.Call<Routes>().GetTaskLore(lores =>
            {
                var loresdatas = lores.Where(x => x.TaskID == data.GetData<TaskInfo>().TaskID);
                foreach (var item in loresdatas)
                {
                    // A student counts for a lore when its LorePointID contains the lore's ID and
                    // its Cid matches the class.
                    var cstudents = (normal.compeleteStudent ?? new RankInfo[0]).Where(x => x.LorePointID.Contains(item.LorePointId) && x.Cid == cinfo.Cid);
                    var sstudents = (normal.studyStudent ?? new RankInfo[0]).Where(x => x.LorePointID.Contains(item.LorePointId) && x.Cid == cinfo.Cid);
                    var students = (normal.rankTotal ?? new RankInfo[0]).Where(x => x.Cid == cinfo.Cid);
                    var cc = cstudents.Count() + sstudents.Count();
                        // The axis top comes from the whole class, not from the lore, so SetLabels
                        // writes the same labels on every pass.
                        var max = Mathf.CeilToInt(students.Count() / 5f) *5;
                    SetLabels(max);
                        // Studied means completed plus still studying; the study bar divides by the
                        // axis top and the correct bar by the class student count, so an empty class gives NaN.
                        var StudySlider = new VerticalSliderItem(cc / (float)max, item.LoreName, false, VerticalSliderType.LorePoint, max);
                        StudySlider.Created(StudyContent, StudySlider.Show);
                        var num = cstudents.Count() / (float)students.Count();
                        var CorrectSlider = new VerticalSliderItem(num, item.LoreName, true, VerticalSliderType.LorePoint, max);
                        CorrectSlider.Created(CorrectContent, CorrectSlider.Show);
                }
            });
        }

        /// <summary>
        /// Builds the same bars as ClassHandle, but over every student with no class filter.
        /// </summary>
        void NormalHandle()
        {
            var normal = data.GetData<TaskNormalData>();
            Debug.LogError(normal);
            Controller.Call<Routes>().GetTaskLore(lores => {
                var loresdatas = lores.Where(x => x.TaskID == data.GetData<TaskInfo>().TaskID);
                // Null arrays are replaced on the shared TaskNormalData itself, so later readers
                // of the data model also see empty arrays.
                if (normal.compeleteStudent == null)
                {
                    normal.compeleteStudent = new RankInfo[0];
                }
                if (normal.studyStudent == null)
                {
                    normal.studyStudent = new RankInfo[0];
                }
                if (normal.rankTotal == null)
                {
                    normal.rankTotal = new RankInfo[0];
                }
                foreach (var item in loresdatas)
                {
                    var cstudents = normal.compeleteStudent.Where(x => x.LorePointID.Contains(item.LorePointId));
                    var sstudents = normal.studyStudent.Where(x => x.LorePointID.Contains(item.LorePointId));
                    var students = normal.rankTotal.Where(x => x.LorePointID.Contains(item.LorePointId));
                    var cc = cstudents.Count() + sstudents.Count();
                    // Example: 23 ranked students give an axis top of 25; 8 completed and 4
                    // studying give a study bar of 12/25 = 0.48 and a correct bar of 8/23, about
                    // 0.35. With no ranked students both divisions are by 0.
                    var max = Mathf.CeilToInt(normal.rankTotal.Count() / 5f) * 5;
                    SetLabels(max);
                    var StudySlider = new VerticalSliderItem(cc / (float)max, item.LoreName, false, VerticalSliderType.LorePoint, max);
                        StudySlider.Created(StudyContent, StudySlider.Show);
                        var num = cstudents.Count() / (float)normal.rankTotal.Count();
                        var CorrectSlider = new VerticalSliderItem(num, item.LoreName, true, VerticalSliderType.LorePoint, max);
                        CorrectSlider.Created(CorrectContent, CorrectSlider.Show);

                }
            });
        }

        /// <summary>
        /// Passes raw counts instead of fractions: the study bar gets the number of students listed
        /// for the lore, and the correct bar gets the summed per-student accuracy with the total
        /// student count as its maximum. Nothing is drawn when c is set.
        /// </summary>
        void TestTaskHandle()
        {
            if (c == null)
            {
                // The int cast applies to the ceiling before the multiply, so the top is still a
                // multiple of 5.
                var max = (int)Mathf.Ceil((float)taskNormal.All.Count / 5) * 5;
                SetLabels(max);

                foreach (var lore in LayerTreeInfo[title])
                {
                    if (taskNormal.LoreStudent.ContainsKey(lore.id3))
                    {
                        var StudySlider = new VerticalSliderItem(taskNormal.LoreStudent[lore.id3].Count, lore.name3, false, VerticalSliderType.LorePoint, max);
                        StudySlider.Created(StudyContent, StudySlider.Show);
                    }
                    else
                    {
                        var StudySlider = new VerticalSliderItem(0, lore.name3, false, VerticalSliderType.LorePoint, max);
                        StudySlider.Created(StudyContent, StudySlider.Show);
                    }
                    var r = 0f;
                    // Students with no accuracy entry for this lore add nothing to the sum.
                    foreach (var student in taskNormal.StudentLorePointAccuracy)
                    {
                        if (student.Value.ContainsKey(lore.id3))
                        {
                            r += student.Value[lore.id3];
                        }
                    }
                    var CorrectSlider = new VerticalSliderItem(r, lore.name3, true, VerticalSliderType.LorePoint, taskNormal.dp.AllStudent.Count);
                    CorrectSlider.Created(CorrectContent, CorrectSlider.Show);
                }
            }
            else
            {

            }
        }
        /// <summary>
        /// Writes the axis labels on children named for their percentages. Every caller passes a
        /// multiple of 5, so each product is a whole number and Round only clears floating-point
        /// error: 15 gives 3, 6, 9, 12 and 15.
        /// </summary>
        void SetLabels(int value)
        {
            StudyLeft.FindChild<Text>("20").text = Math.Round(value * 0.2d).ToString();
            StudyLeft.FindChild<Text>("40").text = Math.Round(value * 0.4d).ToString();
            StudyLeft.FindChild<Text>("60").text = Math.Round(value * 0.6d).ToString();
            StudyLeft.FindChild<Text>("80").text = Math.Round(value * 0.8d).ToString();
            StudyLeft.FindChild<Text>("100").text = value.ToString();
        }


        /// <summary>
        /// Without a class it matches TestTaskHandle. With class c, the axis top, the study count
        /// and the accuracy sum are limited to students in CSinfo for that class, and the correct
        /// bar's maximum is that class's student count from DicClassStudent.
        /// </summary>
        void NormalTaskHandle()
        {
            if (c == null)
            {
                var max = (int)Mathf.Ceil(taskNormal.All.Count / 5f) * 5;
                SetLabels(max);

                foreach (var lore in LayerTreeInfo[title])
                {
                    if (taskNormal.LoreStudent.ContainsKey(lore.id3))
                    {
                        var StudySlider = new VerticalSliderItem(taskNormal.LoreStudent[lore.id3].Count, lore.name3, false, VerticalSliderType.LorePoint, max);
                        StudySlider.Created(StudyContent, StudySlider.Show);
                    }
                    else
                    {
                        var StudySlider = new VerticalSliderItem(0, lore.name3, false, VerticalSliderType.LorePoint, max);
                        StudySlider.Created(StudyContent, StudySlider.Show);
                    }
                    var r = 0f;
                    foreach (var student in taskNormal.StudentLorePointAccuracy)
                    {
                        if (student.Value.ContainsKey(lore.id3))
                        {
                            r += student.Value[lore.id3];
                        }
                    }
                    var CorrectSlider = new VerticalSliderItem(r, lore.name3, true, VerticalSliderType.LorePoint, taskNormal.dp.AllStudent.Count);
                    CorrectSlider.Created(CorrectContent, CorrectSlider.Show);
                }
            }
            else
            {
                var max = (int)Mathf.Ceil(taskNormal.CSinfo[c.Cid].Count / 5f) * 5;
                SetLabels(max);

                foreach (var lore in LayerTreeInfo[title])
                {
                    if(taskNormal.LoreStudent.ContainsKey(lore.id3))
                    {
                        // Only students of the lore who are also in the class are added to
                        // ClassStudy.
                        foreach (var student in taskNormal.LoreStudent[lore.id3])
                        {
                            if(taskNormal.CSinfo[c.Cid].Contains(student))
                            {
                                ClassStudy.Add(student);
                            }
                        }
                        var StudySlider = new VerticalSliderItem(ClassStudy.Count, lore.name3, false, VerticalSliderType.LorePoint, max);
                        StudySlider.Created(StudyContent, StudySlider.Show);
                    }
                    else
                    {
                        var StudySlider = new VerticalSliderItem(0, lore.name3, false, VerticalSliderType.LorePoint, max);
                        StudySlider.Created(StudyContent, StudySlider.Show);
                    }
                    var r = 0f;
                    foreach (var student in taskNormal.StudentLorePointAccuracy)
                    {
                        if (student.Value.ContainsKey(lore.id3) && taskNormal.CSinfo[c.Cid].Contains(student.Key))
                        {
                            r += student.Value[lore.id3];
                        }
                    }
                    var CorrectSlider = new VerticalSliderItem(r, lore.name3, true, VerticalSliderType.LorePoint, taskNormal.dp.DicClassStudent[c.Cid].Count);
                    CorrectSlider.Created(CorrectContent, CorrectSlider.Show);
                }
            }
        }
    }
}
