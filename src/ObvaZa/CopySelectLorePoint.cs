/*
 * Lets the user pick articles for a task, grouped by course chapter and then by knowledge point,
 * and adds the picks to the task. Initialize reads the task and course and requests the menu.
 * GetMenu seeds the checks dictionary from the task's existing lores, then builds collapsible
 * chapter rows. Each row expands to knowledge-point toggles. Turning a toggle on loads that
 * point's articles into the right panel, and each article's toggle adds or removes its key in
 * checks. NextClick turns every entry in checks into a TaskLorePointInfo on the task and moves on
 * to the send-task page.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine.Events;

namespace ObvaZa
{
    public class CopySelectLorePoint : ScrollView, IAutomationField
    {
        [ViewField]
        Button Next;
        [ViewField]
        RabbitScrollRect LeftPanel;
        [ViewField]
        RabbitScrollRect RightPanel;
        [ViewField]
        RectTransform Collapse;

        /// <summary>
        /// Read in LoadNormalData. Its CourseID and Type drive all the menu requests in GetMenu.
        /// </summary>
        CourseMenuInfo course;
        /// <summary>
        /// Hidden template that every chapter row is cloned from.
        /// </summary>
        Collapse CollapseItem;
        /// <summary>
        /// Taken from the right panel's content and handed to each article item as it is created.
        /// </summary>
        ToggleGroup checkGroup;
        /// <summary>
        /// The task being built. Its lores mark articles as already chosen, and NextClick appends
        /// to its LorePointID list.
        /// </summary>
        NewTaskInfo task;
        /// <summary>
        /// Keyed "loreId_artId": lore 12 with article 40 gives "12_40". Only the right panel is
        /// cleared when another knowledge point is opened, so picks made under earlier points stay
        /// here.
        /// </summary>
        Dictionary<string, ArticleMenuInfo> checks = new Dictionary<string, ArticleMenuInfo>();

        public CopySelectLorePoint(string name) : base(name)
        {
            TitleName = "选择文章";
            IsGroup = ViewGroup.Task;
            DontCache = true;
        }


        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            UnityUtility.SetClick(Next, NextClick);
            CollapseItem = UnityUtility.FindChild<Collapse>(Collapse, "Item");
            // The template stays hidden, and each clone is activated in CreateCollapseItems.
            CollapseItem.gameObject.SetActive(false);
            checkGroup = RightPanel.content.GetComponent<ToggleGroup>();
            // The task must be read before LoadNormalData, because the menu callback in GetMenu
            // reads task.lores.
            task = data.GetData<NewTaskInfo>();
            LoadNormalData();

        }

        private void NextClick(Button btn)
        {
            // At least one article must be chosen. Otherwise a notice is shown and nothing is
            // added.
            if (checks.Count < 1)
            {
                ModalUtility.ImageModal("请选择至少一篇文章");
                return;
            }
            foreach (var item in checks)
            {
                TaskLorePointInfo info = new TaskLorePointInfo();
                info.artid = item.Value.ArtID;
                info.loreid = item.Value.LoreID;
                info.dir = item.Value.Dir;
                // An entry is added only if no entry with the same artid, loreid and dir exists.
                // Pressing Next twice with article 40 under lore 12 still leaves one entry.
                IEnumerable<TaskLorePointInfo> selected = task.LorePointID.Where(x => x.artid == item.Value.ArtID && x.loreid == item.Value.LoreID && x.dir == item.Value.Dir);
                if (selected.Count() == 0)
                    task.LorePointID.Add(info);
            }
            // The same data object goes on, so the next page sees the task with the new entries.
            Controller.Call<Page>().ToCopySendTask(this, data);
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            course = data.GetData<CourseMenuInfo>();
            GetMenu();
        }

        void GetMenu()
        {
            // A course whose Type is "info" counts as old, and the flag is passed to GetLoreMenu.
            bool old = course.Type == "info";
            Controller.Call<Routes>().GetLoreMenu(course.CourseID, old, datas =>
            {
                if (old)
                {
                    // For old courses, chapters and lores are fetched one after the other and
                    // joined by PID: a lore with PID 5 goes into the lst of the chapter with ID 5.
                    // This tree is built as well as the one made from datas at the end.
                    Controller.Call<Routes>().GetChapter(course.CourseID, chapters =>
                    {
                        Controller.Call<Routes>().GetCourseLore(course.CourseID, lores =>
                         {
                             foreach (var item in chapters)
                             {
                                 item.lst = lores.Where(x => x.PID == item.ID).ToList();
                             }
                             CreateCollapseItems(chapters);
                         });
                    });
                }
                // Seeds checks from the task's existing lores, using the same key format as the
                // article toggles. Articles chosen earlier therefore count on Next even if their
                // knowledge point is never opened.
                if (task.lores != null&& task.lores.Length>0){
                    foreach (var item in task.lores)
                    {
                        var key = item.LorePointID + "_" + item.ArtID;
                            ArticleMenuInfo info = new ArticleMenuInfo();
                            info.ArtID = item.ArtID;
                            info.LoreID = item.LorePointID;
                            info.Dir = item.Dir;
                            if (checks.ContainsKey(key) == false)
                                checks.Add(key, info);
                    }
                }
                // The flat menu from GetLoreMenu is turned into chapters holding their knowledge
                // points before the rows are built.
                CreateCollapseItems(InfoToLayer(datas));
            });
        }

        void CreateCollapseItems(LoreMenuInfo[] datas)
        {
            foreach (var item in datas)
            {
                // Each chapter row is cloned next to the template, under the Collapse container's
                // parent.
                Collapse collapse = RabbitUtility.AddChild<Collapse>(Collapse.parent, CollapseItem.gameObject);
                collapse.gameObject.SetActive(true);
                UnityUtility.FindChild<Text>(collapse, "toggle/Text").text = item.Name;
                Transform Items = UnityUtility.FindChild<RectTransform>(collapse, "Items");
                foreach (var sItem in item.lst)
                {
                    CreateItemContainer(Items, sItem);
                }
            }
        }

        void CreateItemContainer(Transform Items, LoreMenuInfo info)
        {
            // The first child of Items serves as the template for second-level rows, and each
            // clone is activated.
            Collapse collapse = RabbitUtility.AddChild<Collapse>(Items, Items.GetChild(0).gameObject);
            collapse.gameObject.SetActive(true);
            UnityUtility.FindChild<Text>(collapse, "toggle/Text").text = info.Name;
            UnityUtility.FindChild<Toggle>(collapse, "toggle").onValueChanged.AddListener(state =>
            {
                // Only turning a toggle on loads articles. Turning it off changes nothing.
                if (state)
                {
                    // A menu entry without a Dir is treated as old when its articles are
                    // requested.
                    var isold = string.IsNullOrEmpty(info.Dir);
                    Controller.Call<Routes>().GetLoreArticle(info.ID, isold, articles =>
                    {
                        // The panel is cleared before it is refilled, so it shows only the
                        // articles of the point opened last.
                        UnityUtility.ClearImmediate(RightPanel.content, true);
                        if (articles.Length < 1)
                        {
                            ModalUtility.NormalModal("当前知识点下暂无文章，请去PC端完善");
                            return;
                        }
                        foreach (var item in articles)
                        {
                            // Uses the menu entry's ID, which matches the LorePointID part of the
                            // keys seeded in GetMenu.
                            var key = info.ID + "_" + item.ArtID;
                            TaskInfo[] temp = null;
                            if (task.lores != null)
                                temp = task.lores.Where(x => (x.LorePointID + "_" + x.ArtID) == key).ToArray();
                            var article = new ArticleItem(item);
                            article.Created(RightPanel.content, () =>
                            {
                                article.Show();
                                article.SetGroup(checkGroup);
                                // Keeps checks in step with the article toggle. A duplicate add or
                                // a remove of a missing key is ignored.
                                article.SetToggleEvent(value =>
                                {
                                    if (value)
                                    {
                                        if (checks.ContainsKey(key) == false)
                                            checks.Add(key, item);
                                    }
                                    else
                                    {
                                        if (checks.ContainsKey(key) == true)
                                            checks.Remove(key);
                                    }
                                });
                                // Marks the article as selected when its key is already in checks,
                                // whether it was seeded from the task or ticked earlier.
                                foreach (var check in checks)
                                {
                                    bool issame = check.Key == key;
                                    if (issame)
                                    {
                                        article.Selected();
                                    }
                                }
                                if(temp!=null&& temp.Count()>0)
                                {
                                    article.Selected();
                                }
                            });
                        }

                    });
                }
            });
        }
        /// <summary>
        /// Works in two passes so that every chapter exists before any lore is attached, whatever
        /// the order of datas. Every lore's PID must match a chapter's ID in the same array, or
        /// First throws.
        /// </summary>
        LoreMenuInfo[] InfoToLayer(LoreMenuInfo[] datas)
        {
            List<LoreMenuInfo> lst = new List<LoreMenuInfo>();
            foreach (var item in datas)
            {
                if (item.IsChapter())
                    lst.Add(item);
            }
            foreach (var item in datas)
            {
                if (item.IsLore())
                {
                    lst.Where(x => x.ID == item.PID).First().lst.Add(item);
                }
            }
            return lst.ToArray();
        }

        int[] GetSelects()
        {
            List<int> lst = new List<int>();
            return lst.ToArray();
        }

    }

    /// <summary>
    /// One flat menu row. IsChapter and IsLore tell the rows apart by Dir, and InfoToLayer or
    /// GetMenu fills lst.
    /// </summary>
    public class LoreMenuInfo : RabbitSQLite.SQLObject
    {
        public int ID;

        public string Name;

        public DateTime CreateTime;

        public string Info;

        public int Uid;

        public int PID;

        public string Dir;

        public string CType;

        //二级
        public List<LoreMenuInfo> lst = new List<LoreMenuInfo>();

        //判断是否为章
        public bool IsChapter()
        {
            // The ToLower makes the comparison ignore case, so Dir must not be null.
            return this.Dir.ToLower() == "mychapter";
        }
        //判断是否为知识点
        public bool IsLore()
        {
            return this.Dir.ToLower() == "mylore";
        }

    }

    public class ArticleMenuInfo : RabbitSQLite.SQLObject
    {
        /// <summary>
        /// 知识点ID
        /// </summary>
        public int LoreID;

        /// <summary>
        /// 创建人ID 是谁创建的
        /// </summary>
        public int CURUID;

        /// <summary>
        /// 文章名称
        /// </summary>
        public string Title;
        /// <summary>
        /// 工作模式
        /// </summary>
        public int Mode;
        /// <summary>
        /// 创建人真实姓名
        /// </summary>
        public string RealName;

        public string Type;

        public string MD5;

        public int ComStatus;
        public string ApplyStateName;
        public int ApplyState;

        public DateTime ApplyTime;

        public int ArtID;
        public string HeadPath;
        public int IcoFileID;
        public int Uid;
        public int CommentNumber;
        public int RecomNumber;
        public int LookNumber;
        public int CollectNumber;
        public int TransmitNumber;
        public int GoodNumber;
        public string SchoolName;
        public string Dir;
        public int Pid;

        /// <summary>
        /// Unlike IsChapter, this compares Dir exactly, with case.
        /// </summary>
        public bool IsOld()
        {
            return Dir == "info";
        }

        public ArticleMenuInfo()
        {

        }
    }
}
