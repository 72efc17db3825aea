/*
 * Lists classes in two tabs and rebuilds the list whenever the data changes. Tab 0 shows the
 * signed-in user's own classes, loaded by teacher or by student ID. Tab 1 shows every class in the
 * user's school. Switching tabs, enabling the panel and typing in the search box each call a
 * Routes query. The query's callback clears the tab's content container and builds one
 * ClassInfoItem per class. Several fields are shared between these calls: the mine/school
 * empty-list placeholders, the merged Classes list for the school tab, the isLoading guard for
 * teacher loads, and searchVersion, which discards item creations scheduled by an older search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.UI;
namespace ObvaZa
{
    public class ClassPanel : MainPanel, IAutomationField
    {
        [ViewTreeField]
        NavTags NavTags;
        [ViewTreeField]
        RabbitScrollRect ViewPanel;
        protected View parentView;

        private AssetBundle ab;
        [ViewTreeField("ViewPanel/Viewport/Content")]
        private RectTransform Panel1;
        [ViewTreeField("ViewPanel/Viewport/Content")]
        private RectTransform Panel2;
        private AssetBundle icos;
        [ViewField]
        private Button Add;
        [ViewField]
        private Button AddClass;
        [ViewField]
        private Button SourceSearchBtn;
        [ViewField]
        private GameObject DIV;
        [ViewField]
        private InputField SourceSearch;
        [ViewField]
        private Toggle TypeToggle;
        private NormalData normal;
        private bool isFlush;
        /// <summary>
        /// Placeholder shown when the user's own class list is empty. It is created on first need,
        /// then hidden or re-shown instead of rebuilt. It is destroyed once data arrives or the
        /// user's identity changes.
        /// </summary>
        private NoDataItem mine;
        /// <summary>
        /// Placeholder shown when the school class list is empty. It follows the same create,
        /// toggle and destroy rules as mine.
        /// </summary>
        private NoDataItem school;
        /// <summary>
        /// Identity captured in Initialize. OnEnable compares it with the current user's identity
        /// to notice that a different kind of user is now signed in.
        /// </summary>
        private IdentityType type;
        private string lastUser;
        /// <summary>
        /// Set while a teacher list request is in flight. LoadTeacherClass(int) returns at once
        /// while it is set, so repeated tab switches or enables do not stack duplicate rows.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// Incremented by each search response. Delayed item creations capture the value and do
        /// nothing if a newer search response has arrived since.
        /// </summary>
        private int searchVersion;
        /// <summary>
        /// School classes after rows sharing a Cid are merged. It is refilled from scratch on every
        /// school load or search.
        /// </summary>
        private List<ClassInfo> Classes = new List<ClassInfo>();

        public ClassPanel(View parentView, DataModel data)
        {
            this.parentView = parentView;
            this.data = data;
            this.DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            normal = new NormalData();
            // parentView must be a MainView. The `as` cast yields null for any other view, and
            // reading icos from it then throws NullReferenceException.
            icos = (parentView as MainView).icos;
            normal.icos = icos;
            normal.ab = ViewWrapper.atlasABPool["ClassTaskView.atlas"];
            type = UserMger.Ins.User.IdentityType;
            lastUser = UserMger.Ins.User.RealName;
            // On a tab change, the other tab's rows are cleared and its placeholder is hidden
            // before the selected tab loads. Without this, rows or the empty message from both
            // tabs would show in the shared content.
            NavTags.ForeachChange((item) =>
            {
                if (item.index == 0)
                {
                    Panel2.ClearImmediate();
                    if (school != null)
                    {
                        school.gameObject.SetActive(false);
                    }
                    Panel1Data();
                }
                if (item.index == 1)
                {
                    Panel1.ClearImmediate();
                    if (mine != null)
                    {
                        mine.gameObject.SetActive(false);
                    }
                    Panel2Data();
                }

            }, true);
            SetTitle();
            SetEvents();
        }

        protected override void InitializeData()
        {
            base.InitializeData();
        }

        /// <summary>
        /// Runs only for a signed-in user. If the identity differs from the one last seen, both
        /// placeholders are destroyed so they are recreated for the new user. After that, whichever
        /// tab is active is reloaded.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            if (UserMger.Ins.isLogin)
            {
                if (type != UserMger.Ins.User.IdentityType)
                {
                    type = UserMger.Ins.User.IdentityType;
                    if (mine != null)
                    {
                        mine.Destroy();
                        mine = null;
                    }
                    if (school != null)
                    {
                        school.Destroy();
                        school = null;
                    }
                }
                switch (NavTags.ActiveItem().index)
                {
                    case 0:
                        Panel1Data();
                        break;
                    case 1:
                        Panel2Data();
                        break;
                }
            }
        }
        /// <summary>
        /// Only teachers get the right-hand plus dropdown, and it holds a single option. Index 0
        /// opens the create-class page, and the case 1 branch does nothing. Each time the dropdown
        /// opens, its list grows 15 units taller than its current height.
        /// </summary>
        public override void SetTitle()
        {
            base.SetTitle();
            ViewWrapper.Title.BackState(false);
            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
            {
                var btn = ViewWrapper.Title.SetCustom(TitleCustom.Right, "ViewItem/NormalItem/Plus");
                var drop = btn.GetComponent<RabbitDropdown>();
                drop.options.Add(new Dropdown.OptionData("创建班级"));
                drop.onDropDown.AddListener((go) =>
                {
                    Vector2 sizeDelta = go.GetComponent<RectTransform>().sizeDelta;
                    go.GetComponent<RectTransform>().sizeDelta = new Vector2(sizeDelta.x, sizeDelta.y + 15);
                });
                drop.onValueChanged.AddListener((index) =>
                {
                    switch (index)
                    {
                        case 0:
                            CreateClass();
                            break;
                        case 1:

                            break;
                    }
                });
            }
        }
        /// <summary>
        /// With the toggle on, the search box accepts free text and matches by class name. With it
        /// off, the box takes integers only and matches the combined school-and-class number. Every
        /// keystroke runs a search with the toggle state at that moment.
        /// </summary>
        private void SetEvents()
        {

            TypeToggle.onValueChanged.AddListener((state) =>
            {
                if (state)
                {
                    SourceSearch.contentType = InputField.ContentType.Standard;
                }
                else
                {
                    SourceSearch.contentType = InputField.ContentType.IntegerNumber;
                }
            });
            SourceSearch.onValueChanged.AddListener((str) =>
            {
                SearchClass(TypeToggle.isOn);
            });
        }
        private void CreateClass()
        {
            Controller.Call<Page>().ToCreateClass(parentView, null);
        }

        public override void FlushData()
        {
        }
        #region Panel2
        /// <summary>
        /// Queries by the user's school ID (Sid) and identity. If nothing comes back, the own-class
        /// placeholder is hidden and the school placeholder is shown or created. It then returns
        /// without touching Panel2. If data comes back, the placeholder is destroyed before Panel2
        /// is rebuilt.
        /// </summary>
        private void Panel2Data()
        {
            int Id = UserMger.Ins.User.Sid;
            IdentityType identityType = UserMger.Ins.User.IdentityType;
            Controller.Call<Routes>().GetClassInfoBySchool(Id, identityType, (datas) =>
            {
                if (datas.Length == 0)
                {
                    if (mine != null)
                    {
                        mine.gameObject.SetActive(false);
                    }
                    if (school != null)
                    {
                        school.gameObject.SetActive(true);
                    }
                    else
                    {
                        NoDataItem no = new NoDataItem("还没有班级，赶紧邀请老师创建一个吧");
                        school = no;
                        no.Created(rectTransform, no.Show);
                    }
                    return;
                }
                else
                {
                    if (school != null)
                    {
                        school.Destroy();
                        school = null;
                    }

                }
                Classes.Clear();
                Panel2.ClearImmediate();
                // The service returns one row per class-teacher pair. Rows with an already-seen
                // Cid are folded into the first one by appending the teacher ID. For example, rows
                // (Cid 7, TeaIDs "3") and (Cid 7, TeaID 5) become one entry with TeaIDs "3,5". The
                // first row object itself is mutated.
                foreach (var data in datas)
                {
                    if (Classes.Where(x => x.Cid == data.Cid).Count() != 0)
                    {
                        var target = Classes.Where(x => x.Cid == data.Cid).First();
                        target.TeaIDs = string.Format("{0},{1}", target.TeaIDs, data.TeaID);
                    }
                    else
                    {
                        Classes.Add(data);
                    }
                }
                foreach (var data in Classes)
                {
                    data.CurrentPanel = 2;
                    // Each class is wrapped in a one-element DataModel for its row. Once the row
                    // is created, InitSchoolClassData runs after Show, giving it the school-tab
                    // layout flagged by CurrentPanel 2.
                    ClassInfoItem item = new ClassInfoItem(DataModel.CreateDatas(new SQLObject[] { data }));
                    item.Created(Panel2.transform, () =>
                    {
                        item.Show();
                        item.InitSchoolClassData();
                    });
                }
            });
        }

        #endregion
        #region Teacher
        /// <summary>
        /// Uses the personal user ID, not the school ID. Users who are neither teacher nor student
        /// get no request, so the tab stays empty.
        /// </summary>
        private void Panel1Data()
        {
            int Id = UserMger.Ins.User.ID;
            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
            {
                LoadTeacherClass(Id);

            }
            else if (UserMger.Ins.User.IdentityType == IdentityType.Student)
            {
                LoadStudentClass(Id);
            }
        }

        /// <summary>
        /// Routes a search to the active tab: tab 0 by role, tab 1 to the school search. The bool
        /// overloads filter by name when state is true and by combined number when it is false.
        /// </summary>
        private void SearchClass(bool state)
        {
            int index = NavTags.ActiveItem().index;
            if (index == 0)
            {
                if (UserMger.Ins.User.IdentityType == IdentityType.Student)
                {
                    LoadStudentClass(state);
                }
                else if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
                {
                    LoadTeacherClass(state);
                }
            }
            else if (index == 1)
            {
                Panel2Search(state);
            }
        }

        private void Panel2Search(bool state)
        {
            // Re-queries the server on every keystroke instead of filtering cached data, and
            // applies the same Cid merge as Panel2Data. The empty-result placeholder is not
            // handled here.
            Controller.Call<Routes>().GetClassInfoBySchool(UserMger.Ins.User.Sid, UserMger.Ins.User.IdentityType, (datas) =>
            {
                Classes.Clear();
                Panel2.ClearImmediate();
                foreach (var data in datas)
                {
                    if (Classes.Where(x => x.Cid == data.Cid).Count() != 0)
                    {
                        var target = Classes.Where(x => x.Cid == data.Cid).First();
                        target.TeaIDs = string.Format("{0},{1}", target.TeaIDs, data.TeaID);
                    }
                    else
                    {
                        Classes.Add(data);
                    }
                }
                if (state == true)
                {
                    foreach (var data in Classes)
                    {
                        // Name search uses a case-sensitive substring match. An empty search box
                        // matches every class, because Contains("") is true.
                        if (data.ClassName.Contains(SourceSearch.text))
                        {
                            data.CurrentPanel = 2;
                            ClassInfoItem item = new ClassInfoItem(DataModel.CreateDatas(new SQLObject[] { data }));
                            item.Created(Panel2.transform, () =>
                            {
                                item.Show();
                                item.InitSchoolClassData();
                            });
                        }
                    }
                }
                else
                {
                    foreach (var data in Classes)
                    {
                        // Number search needs an exact match on Sid and Cid written one after the
                        // other. For example, Sid 12 and Cid 345 match only the text "12345".
                        if (data.Sid.ToString() + data.Cid.ToString() == SourceSearch.text)
                        {
                            data.CurrentPanel = 2;
                            ClassInfoItem item = new ClassInfoItem(DataModel.CreateDatas(new SQLObject[] { data }));
                            item.Created(Panel2.transform, () =>
                            {
                                item.Show();
                                item.InitSchoolClassData();
                            });
                        }
                    }
                }
            });
        }



        /// <summary>
        /// 加载一个教师的班级列表
        /// </summary>
        /// <param name="id"></param>
        private void LoadTeacherClass(int id)
        {
            if (isLoading)
            {
                return;
            }
            // The flag is cleared only from the scheduled action at the end of the response
            // callback. It therefore stays set through the whole request and its item scheduling.
            isLoading = true;
            string url = Config.config.GetServerUrl("teacherclassinfo-{0}", id);
            Controller.Call<Routes>().GetClassInfoByTeacher(id, (datas) =>
            {
                // Rows are not created inline. Each class is handed to CoroutineUtility.CoolStart,
                // and the item is built when that scheduled action runs.
                Panel1.ClearImmediate();
                foreach (var data in datas)
                {
                    CoroutineUtility.CoolStart(() =>
                    {
                        data.CurrentPanel = 1;
                        ClassInfoItem item = new ClassInfoItem(DataModel.CreateDatas(new SQLObject[] { data }));
                        item.Created(Panel1.transform, () =>
                        {
                            item.Show();
                            // A teacher who is SuperMger of the class goes to the manager page.
                            // Any other teacher, or a non-teacher, goes to the read-only class
                            // page. In every case the row then runs DoLerp.
                            item.SetMgerBtn("查看", (dataModel) =>
                            {
                                if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
                                {
                                    if (data.ClassIdentityType == ClassIdentityType.SuperMger)
                                    {
                                        Controller.Call<Page>().ToClassManager(this, dataModel);
                                    }
                                    else
                                    {
                                        Controller.Call<Page>().ToLookClass(this, dataModel);
                                    }
                                }
                                else
                                {
                                    Controller.Call<Page>().ToLookClass(this, dataModel);
                                }
                                item.DoLerp();
                            }, true, true);
                            item.SetDragX(1);
                            // The pending-application marker appears only when the class has
                            // applications and the user is its SuperMger, since only that page can
                            // act on them.
                            if (data.ApplyCount > 0)
                            {
                                if (data.ClassIdentityType == ClassIdentityType.SuperMger)
                                {
                                    item.SetMgerMSG();
                                }
                            }

                        });
                    });
                }
                CoroutineUtility.Applay(() =>
                {
                    isLoading = false;
                }, 1);
            });
        }

        /// <summary>
        /// 搜索教师创建班级
        /// </summary>
        /// <param name="state"></param>
        private void LoadTeacherClass(bool state)
        {
            Controller.Call<Routes>().GetClassInfoByTeacher(UserMger.Ins.User.ID, (datas) =>
            {
                // The version is taken inside the response, not at call time. If two searches
                // overlap, only creations queued by the response that arrived last will run.
                // Earlier queued items see a changed searchVersion and skip.
                int version = ++searchVersion;
                Panel1.ClearImmediate();
                if (state == true)
                {
                    foreach (var data in datas)
                    {
                        if (data.ClassName.Contains(SourceSearch.text))
                        {
                            CoroutineUtility.CoolStart(() => { if (version == searchVersion) CreateTeacherClassItem(data); }, 5);
                        }
                    }
                }
                else
                {
                    foreach (var data in datas)
                    {
                        if (data.Sid.ToString() + data.Cid.ToString() == SourceSearch.text)
                        {
                            CoroutineUtility.CoolStart(() => { if (version == searchVersion) CreateTeacherClassItem(data); }, 5);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Builds a single tab 0 row for a teacher search result. Unlike the load path, its button
        /// is labelled differently, does not call DoLerp, and always routes by SuperMger without
        /// checking identity.
        /// </summary>
        private void CreateTeacherClassItem(ClassInfo data)
        {
            data.CurrentPanel = 1;
            ClassInfoItem item = new ClassInfoItem(DataModel.CreateDatas(new SQLObject[] { data }));
            item.Created(Panel1.transform, () =>
            {
                item.Show();
                item.SetMgerBtn("班级管理", (dataModel) =>
                {
                    if (data.ClassIdentityType == ClassIdentityType.SuperMger)
                    {
                        Controller.Call<Page>().ToClassManager(this, dataModel);
                    }
                    else
                    {
                        Controller.Call<Page>().ToLookClass(this, dataModel);
                    }
                }, true, true);
                if (data.ApplyCount > 0)
                {
                    if (data.ClassIdentityType == ClassIdentityType.SuperMger)
                    {
                        item.SetMgerMSG();
                    }

                }
                item.SetDragX(1);
            });
        }
        #endregion
        #region Student
        /// <summary>
        /// 加载学生的班级列表
        /// </summary>
        /// <param name="id"></param>
        private void LoadStudentClass(int id)
        {
            // Fetches classes by personal user ID. An empty result hides the school placeholder
            // and shows or creates the own-class placeholder. It then returns before any rows are
            // scheduled.
            Controller.Call<Routes>().GetClassInfoByUser(id, (datas) =>
            {
                Panel1.ClearImmediate();
                if (datas.Length == 0)
                {
                    if (school != null)
                    {
                        school.gameObject.SetActive(false);
                    }
                    if (mine != null)
                    {
                        mine.gameObject.SetActive(true);
                    }
                    else
                    {
                        NoDataItem no = new NoDataItem("还没有班级，赶紧寻找你的组织吧");
                        mine = no;
                        no.Created(rectTransform, no.Show);
                    }
                    return;
                }
                else
                {
                    if (mine != null)
                    {
                        mine.Destroy();
                        mine = null;
                    }
                }
                if (Panel1.childCount == datas.Length)
                {
                    return;
                }
                if (datas == null) //判空
                {
                    return;
                }
                for (int i = 0; i < datas.Length; i++)
                {
                    // The loop counter is copied into a local so each scheduled closure captures
                    // its own index. Without the copy, every closure would share the one for-loop
                    // variable and read its final value.
                    int index = i;
                    CoroutineUtility.CoolStart(() =>
                    {
                        datas[index].CurrentPanel = 1;
                        ClassInfoItem item = new ClassInfoItem(DataModel.CreateDatas(new SQLObject[] { datas[index] }));
                        item.Created(Panel1.transform, () =>
                        {
                            item.Show();
                            item.SetInfoBtn(null, null, false, true);
                            item.SetMgerBtn("查看", (dataModel) =>
                            {
                                Controller.Call<Page>().ToLookClass(this, dataModel);
                                item.DoLerp();
                            }, true, true);
                            // Student rows always open the read-only class page and never get the
                            // manager route or the application marker.
                            item.SetDragX(1);
                        });
                    }, 5);
                }
            });
        }

        /// <summary>
        /// 搜索学生的班级
        /// </summary>
        /// <param name="state"></param>
        private void LoadStudentClass(bool state)
        {
            Controller.Call<Routes>().GetClassInfoByUser(UserMger.Ins.User.ID, (datas) =>
            {
                // Same version scheme as the teacher search, so a newer keystroke's response
                // cancels items still queued from an older one.
                int version = ++searchVersion;
                Panel1.ClearImmediate();
                if (datas == null) //判空
                {
                    return;
                }
                if (state == true)
                {
                    foreach (var data in datas)
                    {
                        if (data.ClassName.Contains(SourceSearch.text))
                        {
                            CoroutineUtility.CoolStart(() => { if (version == searchVersion) CreateStudentClassItem(data); }, 5);
                        }
                    }
                }
                else
                {
                    foreach (var data in datas)
                    {
                        if (data.Sid.ToString() + data.Cid.ToString() == SourceSearch.text)
                        {
                            CoroutineUtility.CoolStart(() => { if (version == searchVersion) CreateStudentClassItem(data); }, 5);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Builds one tab 0 row for a student search result, set up exactly like the rows in
        /// LoadStudentClass(int).
        /// </summary>
        private void CreateStudentClassItem(ClassInfo data)
        {
            data.CurrentPanel = 1;
            ClassInfoItem item = new ClassInfoItem(DataModel.CreateDatas(new SQLObject[] { data }));
            item.Created(Panel1.transform, () =>
            {
                item.Show();
                item.SetInfoBtn(null, null, false, true);
                item.SetMgerBtn("查看", (dataModel) =>
                {
                    Controller.Call<Page>().ToLookClass(this, dataModel);
                    item.DoLerp();
                }, true, true);
                item.SetDragX(1);
            });
        }
        #endregion
    }
}
