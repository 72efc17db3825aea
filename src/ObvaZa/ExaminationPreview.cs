/*
 * Builds a scrollable preview of an exam paper and fills taskInfo.AssessInfos with the question
 * IDs and per-question scores that the Next button passes on. Initialize picks one of three paths.
 * If the task has a StartTime and no ExTypeInfo was passed, EditorTask loads the task's saved
 * questions. Otherwise MakeRandom draws questions per type, or MakeSelect uses hand-picked ones.
 * Each path asks Routes for full AssessInfo records and, in the callbacks, clones the hidden title
 * row and adds one TopicContentItem per question. SetClicks must run after extypinfo is set, since
 * it picks the Rebuild behaviour from it.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;
using System.Collections.Generic;
using UnityEngine.Events;
using System.Linq;

namespace ObvaZa
{
    public class ExaminationPreview : ScrollView, IAutomationField
    {
        #region ui
        [ViewField]
        RectTransform Content;
        [ViewField]
        Button Rebuild;
        [ViewField]
        Button Next;
        #endregion

        TopicInfo[] topic;
        TaskInfo taskInfo;
        ExTypeInfo extypinfo;
        GameObject typeTitle;
        /// <summary>
        /// Incremented inside each GetAssessInfosByIDs callback, so section numbers follow the
        /// order in which responses arrive, not the order of requests. It is reset to 0 before each
        /// build, so a Rebuild numbers again from 一.
        /// </summary>
        int TopicTypeIndex = 0;//记录当前本次生成是第几种题型
        static UnityAction aqf;
        //存放题型对象的字典
        Dictionary<string, TopicInfo> dicType = new Dictionary<string, TopicInfo>();
        //存放分值对象的字典
        Dictionary<float, List<TopicInfo>> dicScore = new Dictionary<float, List<TopicInfo>>();

        public ExaminationPreview(string name) : base(name)
        {
            TitleName = "预览试卷";
            DontCache = true;
            IsGroup = ViewGroup.Task;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            //获得所有题目
            Controller.Call<Routes>().GetAssessInfos(delegate (TopicInfo[] infos)
            {
                topic = infos;
            });
            taskInfo = data.GetData<TaskInfo>();
            // The first child of Content is the hidden section-title row; every section title is a
            // clone of it, so it must stay at index 0.
            typeTitle = Content.GetChild(0).gameObject;
            // A StartTime with no ExTypeInfo in the data marks an existing task being edited. In
            // that case extypinfo stays null, and SetClicks relies on that to send Rebuild back to
            // the settings view.
            if (taskInfo.StartTime != null && data.GetData<ExTypeInfo>() == null)
            {
                EditorTask();
            }
            else
            {
                extypinfo = data.GetData<ExTypeInfo>();
                //清空上个界面传入的题目  以当前界面手选或随机选取的替代
                taskInfo.AssessInfos.Clear();
                RandomOrSelect();
            }
            SetClicks();
        }
        //编辑任务
        private void EditorTask()
        {
            // Two chained requests: first the task's saved TopicInfo rows (ID plus score), then
            // the full AssessInfo records for those IDs. Scores are copied across by AssessID, and
            // First throws if a returned record has no matching row.
            Controller.Call<Routes>().GetTaskAssessInfos(taskInfo.TaskID, delegate (TopicInfo[] topicinfos)
            {
                // The loaded rows replace AssessInfos, so Next sends the saved questions and
                // scores unchanged.
                taskInfo.AssessInfos = topicinfos.ToList();
                Controller.Call<Routes>().GetAssessInfosByIDs(AssessInfosToArray(topicinfos.ToList()), delegate (AssessInfo[] assessinfos)
                {
                    foreach (var item in assessinfos)
                    {
                        item.Score = topicinfos.Where(x => x.AssessID == item.ID).First().Score;
                        TopicContentItem tci = new TopicContentItem(item, TopicItemType.Editor);
                        tci.Created(Content, tci.Show);
                    }
                });

            });
        }
        //获取题目ID集合
        int[] AssessInfosToArray(List<TopicInfo> infos)
        {
            List<int> ids = new List<int>();
            foreach (TopicInfo item in infos)
            {
                ids.Add(item.AssessID);
            }
            return ids.ToArray();
        }

        //判断是手动还是随机,还是编辑界面传来的用于编辑的数据
        void RandomOrSelect()
        {
            if (extypinfo.isRandom) MakeRandom(); else MakeSelect();
        }
        //随机生成题目
        void MakeRandom()
        {
            //随机显示
            //随机取X个题目
            //先拿到当前题型的所有题目
            ExTypeInfo _exTypeInfo = data.GetData<ExTypeInfo>();
            // A copy of the pool, so drawn questions can be removed without changing TopicRound.
            List<TopicInfo> currentTypeTopics = new List<TopicInfo>();
            foreach (TopicInfo item in _exTypeInfo.TopicRound)
            {
                currentTypeTopics.Add(item);
            }
            //遍历此题型中需要的题目数量 
            taskInfo.AssessInfos = new List<TopicInfo>();
            for (int i = 0; i < extypinfo.Amount; i++)
            {
                //从题型中所有的题目中随机取
                int ran = Random.Range(0, currentTypeTopics.Count);
                TopicInfo tInfo = currentTypeTopics[ran];
                //判断获取的题目是否是该题型的题目
                if (tInfo.TypeID == extypinfo.type)
                {
                    Debug.Log(tInfo.AssessID + "_" + tInfo.TypeID);
                    //清除数据污染
                    TopicInfo ti = new TopicInfo();
                    ti.AssessID = 0;
                    ti.AssessID = tInfo.AssessID;
                    ti.Score = extypinfo.Score;
                    taskInfo.AssessInfos.Add(ti);
                    currentTypeTopics.Remove(currentTypeTopics[ran]);
                }
                else
                {
                    //如果不是,重新获取
                    i--;
                }
            }
            List<int> ids = new List<int>();
            foreach (var item in taskInfo.AssessInfos)
            {
                ids.Add(item.AssessID);
            }
            TopicTypeIndex = 0;
            // The callback fills the title row. For example, the third section with 5 questions at
            // 2 points shows "三、<Type> (5题,2分/题)", with Type taken from the first returned record.
            // It numbers the questions 1..n through Tid.
            Controller.Call<Routes>().GetAssessInfosByIDs(ids.ToArray(), delegate (AssessInfo[] infos)
            {
                TopicTypeIndex += 1;
                //随机生成题型title
                GameObject go = Content.AddChild(typeTitle);
                go.FindChild<Text>(string.Empty).text = string.Format("{3}、{0} ({1}题,{2}分/题)", infos[0].Type, infos.Length, extypinfo.Score, NumberToChinese(TopicTypeIndex.ToString()));
                go.SetActive(true);
                int selectedIndex = 0;
                foreach (AssessInfo item in infos)
                {
                    selectedIndex++;
                    //分值设置
                    item.Score = extypinfo.Score;
                    //题号设置
                    item.Tid = selectedIndex;
                    TopicContentItem tci = new TopicContentItem(item, TopicItemType.Normal);
                    tci.Created(Content, tci.Show);
                }
            });
            // The remaining sections repeat the same draw with their own type, Amount and Score.
            // show keeps the pooled objects so their IDs can be requested.
            foreach (ExTypeInfo otherType in _exTypeInfo.lst)
            {
                List<TopicInfo> tp = new List<TopicInfo>();
                List<TopicInfo> show = new List<TopicInfo>();
                foreach (TopicInfo ti in otherType.TopicRound)
                {
                    tp.Add(ti);
                }
                for (int i = 0; i < otherType.Amount; i++)
                {
                    //从题型中所有的题目中随机取
                    int ran = Random.Range(0, tp.Count);
                    TopicInfo tInfo = tp[ran];
                    //判断获取的题目是否是该题型的题目
                    if (tInfo.TypeID == otherType.type)
                    {
                        //清除数据污染
                        TopicInfo ti = new TopicInfo();
                        ti.AssessID = 0;
                        ti.AssessID = tInfo.AssessID;
                        ti.Score = otherType.Score;
                        taskInfo.AssessInfos.Add(ti);
                        show.Add(tInfo);
                        tp.Remove(tInfo);
                    }
                    else
                    {
                        //如果不是,重新获取
                        i--;
                    }
                }
                List<int> si = new List<int>();
                foreach (TopicInfo item in show)
                {
                    si.Add(item.AssessID);
                }
                // Each section has its own request, so where a section appears depends on when its
                // callback runs. Tid restarts at 1 in every section.
                Controller.Call<Routes>().GetAssessInfosByIDs(si.ToArray(), delegate (AssessInfo[] infos)
                {
                    TopicTypeIndex += 1;
                    //随机生成题型title
                    int selectedIndex = 0;
                    GameObject go = Content.AddChild(typeTitle);
                    go.FindChild<Text>(string.Empty).text = string.Format("{3}、{0} ({1}题,{2}分/题)", infos[0].Type, infos.Length, otherType.Score, NumberToChinese(TopicTypeIndex.ToString()));
                    go.SetActive(true);
                    foreach (AssessInfo item in infos)
                    {
                        selectedIndex++;
                        //分值设置
                        item.Score = otherType.Score;
                        //题号设置
                        item.Tid = selectedIndex;
                        TopicContentItem tci = new TopicContentItem(item, TopicItemType.Normal);
                        tci.Created(Content, tci.Show);
                    }
                });
            }
        }


        //将阿拉伯数字转换为中文数字
        private string NumberToChinese(string numberStr)
        {
            string able = "0123456789";
            string cha = "零一二三四五六七八九";
            char[] charArray = numberStr.ToCharArray();
            for (int i = 0; i < charArray.Length; ++i)
            {
                int a = able.IndexOf(charArray[i]); //返回查找对象在目标字符串中的位置
                if (a != -1)
                {
                    charArray[i] = cha.ToCharArray()[a];
                }
            }
            able = null;
            cha = null;
            return new string(charArray);
        }

        //手动生成题目
        void MakeSelect()
        {
            TopicTypeIndex = 0;
            List<int> ids = new List<int>();
            if (extypinfo.SelectedTopics == null)
            {
                Controller.Call<Routes>().GetAssessInfosByIDs(ids.ToArray(), delegate (AssessInfo[] infos)
                {
                    TopicTypeIndex += 1;

                    GameObject go = Content.AddChild(typeTitle);
                    go.FindChild<Text>(string.Empty).text = string.Format("{3}、{0} ({1}题,{2}分/题)", infos[0].Type, infos.Length, extypinfo.Score, NumberToChinese(TopicTypeIndex.ToString()));
                    go.SetActive(true);
                    foreach (AssessInfo item in infos)
                    {
                        TopicContentItem tci = new TopicContentItem(item, TopicItemType.Normal);
                        tci.Created(Content, tci.Show);
                        ExTypeInfo info = new ExTypeInfo();
                        extypinfo.lst.Add(info);
                    }
                });
            }
            else
            {
                foreach (TopicInfo item in extypinfo.SelectedTopics)
                {
                    ids.Add(item.AssessID);
                    //清除数据污染
                    TopicInfo ti = new TopicInfo();
                    ti.AssessID = item.AssessID;
                    ti.Score = extypinfo.Score;
                    taskInfo.AssessInfos.Add(ti);
                }
                Controller.Call<Routes>().GetAssessInfosByIDs(ids.ToArray(), delegate (AssessInfo[] infos)
                {
                    // A null or empty response returns before TopicTypeIndex is incremented, so an
                    // empty section takes no number and adds no title row.
                    if (infos == null || infos.Length == 0) return;
                    TopicTypeIndex += 1;

                    GameObject go = Content.AddChild(typeTitle);
                    go.FindChild<Text>(string.Empty).text = string.Format("{3}、{0} ({1}题,{2}分/题)", infos[0].Type, infos.Length, extypinfo.Score, NumberToChinese(TopicTypeIndex.ToString()));
                    go.SetActive(true);
                    foreach (AssessInfo item in infos)
                    {
                        TopicContentItem tci = new TopicContentItem(item, TopicItemType.Normal);
                        tci.Created(Content, tci.Show);
                    }
                });
            }
            //设置过分值的
            foreach (ExTypeInfo item in extypinfo.lst)
            {

                // Reusing ids works because ToArray already copied the earlier contents into the
                // array that was sent. item.SelectedTopics must not be null here, or the foreach
                // throws.
                ids.Clear();
                foreach (TopicInfo info in item.SelectedTopics)
                {
                    ids.Add(info.AssessID);
                    //清除数据污染
                    TopicInfo ti = new TopicInfo();
                    ti.AssessID = info.AssessID;
                    ti.Score = item.Score;
                    taskInfo.AssessInfos.Add(ti);
                }
                Controller.Call<Routes>().GetAssessInfosByIDs(ids.ToArray(), delegate (AssessInfo[] infos)
                {
                    if (infos == null || infos.Length == 0) return;
                    TopicTypeIndex += 1;

                    GameObject go = Content.AddChild(typeTitle);
                    go.FindChild<Text>(string.Empty).text = string.Format("{3}、{0} ({1}题,{2}分/题)", infos[0].Type, infos.Length, item.Score, NumberToChinese(TopicTypeIndex.ToString()));
                    go.SetActive(true);
                    foreach (AssessInfo info in infos)
                    {
                        TopicContentItem tci = new TopicContentItem(info, TopicItemType.Normal);
                        tci.Created(Content, tci.Show);
                    }
                });
            }
        }

        //添加事件
        void SetClicks()
        {
            if (extypinfo == null)
            {
                Rebuild.onClick.AddListener(() =>
                {
                    Controller.Call<Page>().ToSetExaminationView(this, data);
                });
            }
            else if (extypinfo.isRandom)
            {
                Rebuild.onClick.AddListener(() =>
                {
                    // MakeRandom replaces taskInfo.AssessInfos with a new list, so the re-roll
                    // does not keep the earlier draw's IDs.
                    Content.ClearImmediate(1, true);
                    //重新随机
                    RandomOrSelect();
                });
            }
            else
            {
                Rebuild.onClick.AddListener(() =>
                {
                    //回退到手选题目界面
                    ViewWrapper.Title.BackClick();
                });
            }
            Next.onClick.AddListener(() =>
            {
                // Only taskInfo, with the AssessInfos built on this page, is passed to the send
                // view.
                Controller.Call<Page>().ToSendExaminationView(this, DataModel.CreateDatas(taskInfo));
            });
        }
    }
}
