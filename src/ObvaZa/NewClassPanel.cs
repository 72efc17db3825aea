/*
 * Lists classes in two tabs: the user's own classes (index 0) and the school's classes (index 1).
 * They sit under a vertical scroll that builds ten more items whenever it signals a need for more.
 * Switching tabs clears Content and the paging state and sets initContent until the server reply
 * arrives, and the scroll handler in Show ignores signals while that flag is set. Each reply
 * stores the whole array and builds page 1; later pages slice the same array without further
 * requests. Teacher items get buttons for class learning details and class management.
 */
using System.Linq;
using BralaDor;
using RabbitSQLite;
using UnityEngine;

namespace ObvaZa
{
    public class NewClassPanel : ViewPanel, IAutomationField
    {
        [ViewField] NavTags NavTags;
        [ViewField] RectTransform Content;
        View parentView;
        ScrollVerticalGroup scroll;

        AssetBundle icos;
        NormalData normal;

        /// <summary>
        /// True from a tab switch until that tab's request returns, so scrolling cannot page
        /// through a list that has not arrived.
        /// </summary>
        bool initContent;
        int page = 1;
        /// <summary>
        /// page is 1-based. maxPage is set to the page whose slice ran past the end of the array
        /// and is 0 until then.
        /// </summary>
        int maxPage;
        /// <summary>
        /// Only school items are recorded here, and the record is used to skip a Cid that has
        /// already been built.
        /// </summary>
        System.Collections.Generic.List<ClassInfo> createdClass = new System.Collections.Generic.List<ClassInfo>();
        ClassInfo[] schoolClass;
        ClassInfo[] personClass;

        public NewClassPanel(View parentView, DataModel data)
        {
            this.parentView = parentView;
            this.data = data;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            scroll = Content.GetComponent<ScrollVerticalGroup>();
            normal = new NormalData();
            // parentView must be a MainView; its icon bundle is shared through the NormalData that
            // is handed to the class task view.
            icos = (parentView as MainView).icos;
            normal.icos = icos;
            NavTags.ForeachChange(item =>
            {
                // Every tab change starts from scratch: the list is emptied, paging goes back to
                // page 1, and the tab's data is requested again.
                Content.ClearImmediate(true);
                createdClass.Clear();
                page = 1;
                maxPage = 0;
                initContent = true;
                if (item.index == 0)
                {
                    LoadPersonClass();
                }
                else if (item.index == 1)
                {
                    LoadSchoolClass();
                }
            }, true);
        }

        public override void Show()
        {
            base.Show();
            scroll.action += state =>
            {
                // A true state from the scroll asks for more items. page is incremented before
                // building, so the new slice starts right after the previous one.
                if (state && !initContent)
                {
                    if (NavTags.ActiveItem().index == 0)
                    {
                        page++;
                        UpdatePersonClass();
                    }
                    else if (NavTags.ActiveItem().index == 1)
                    {
                        page++;
                        UpdateSchoolClassItem();
                    }

                }
            };
            scroll.Init(() => { });
        }

        void LoadSchoolClass()
        {
            // The school list is requested by the user's Sid and IdentityType.
            Controller.Call<Routes>().GetClassInfoBySchool(UserMger.Ins.User.Sid, UserMger.Ins.User.IdentityType, datas =>
            {
                initContent = false;
                if (datas.Length == 0)
                {
                    NoDataItem noData = new NoDataItem("还没有班级，赶紧创建或邀请老师创建一个吧");
                    noData.Created(Content, noData.Show);
                    return;
                }
                schoolClass = datas;
                UpdateSchoolClassItem();
            });
        }

        void UpdateSchoolClassItem()
        {
            // Builds indexes from start up to page*10. Example with 23 classes: page 1 builds 0–9
            // and page 2 builds 10–19. Page 3 builds 20–22 and, for indexes 23–29, sets maxPage to
            // 3. Later pages find no index in range and build nothing. A call for the page equal
            // to maxPage returns at once.
            int start = (page - 1) * 10;
            if (page == maxPage)
            {
                return;
            }
            for (int i = start; i < page * 10; i++)
            {
                if (i < schoolClass.Length)
                {
                    // Skips a class whose Cid has already been built, so the same class is never
                    // listed twice.
                    if (createdClass.Where(x => x.Cid == schoolClass[i].Cid).Count() == 0)
                    {
                        CreateSchoolClassItem(schoolClass[i]);
                    }
                }
                else
                {
                    maxPage = page;
                }
            }
        }

        void CreateSchoolClassItem(ClassInfo data)
        {
            ClassInfoItem item = new ClassInfoItem(DataModel.CreateDatas(data));
            item.Created(Content, () =>
            {
                item.Show();
                item.InitSchoolClassData();
                item.gameObject.AddComponent<ScrollItem>();
            });
            // Recorded right away, before the item's Created callback runs, so the duplicate check
            // sees it immediately.
            createdClass.Add(data);
        }

        void LoadPersonClass()
        {
            // Teachers and students use different requests; any other identity type loads nothing.
            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
            {
                LoadTeacherClass();
            }
            else if (UserMger.Ins.User.IdentityType == IdentityType.Student)
            {
                LoadStudentClass();
            }
        }

        void LoadStudentClass()
        {
            Controller.Call<Routes>().GetClassInfoByUser(UserMger.Ins.User.ID, (datas) =>
            {
                initContent = false;
                if (datas.Length == 0)
                {
                    NoDataItem noData = new NoDataItem("还没有已加入的班级，快去加入一个吧");
                    noData.Created(Content, noData.Show);
                    return;
                }
                personClass = datas;
                UpdatePersonClass();
            });
        }

        void LoadTeacherClass()
        {
            Controller.Call<Routes>().GetClassInfoByTeacher(UserMger.Ins.User.ID, (datas) =>
            {
                initContent = false;
                if (datas.Length == 0)
                {
                    NoDataItem noData = new NoDataItem("还没有已加入的班级，快去创建一个吧");
                    noData.Created(Content, noData.Show);
                    return;
                }
                personClass = datas;
                UpdatePersonClass();
            });
        }

        void UpdatePersonClass()
        {
            // Teachers and students get paged items here.
            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
            {
                UpdateClassPage(CreateTeacherClassItem);
            }
            else if (UserMger.Ins.User.IdentityType == IdentityType.Student)
            {
                UpdateClassPage(CreateStudentClassItem);
            }
        }

        private void CreateStudentClassItem(ClassInfo data)
        {
            // Student items get no extra buttons and are not added to createdClass.
            ClassInfoItem item = new ClassInfoItem(DataModel.CreateDatas(data));
            item.Created(Content, () =>
            {
                item.Show();
                item.gameObject.AddComponent<ScrollItem>();
            });
        }

        /// <summary>Builds the current page of ten classes with createItem.</summary>
        void UpdateClassPage(System.Action<ClassInfo> createItem)
        {
            // Pages in the same way as UpdateSchoolClassItem but without the Cid check, and each
            // item is built by the createItem delegate chosen in UpdatePersonClass.
            int start = (page - 1) * 10;
            if (page == maxPage)
            {
                return;
            }
            for (int i = start; i < page * 10; i++)
            {
                if (i < personClass.Length)
                {
                    createItem(personClass[i]);
                }
                else
                {
                    maxPage = page;
                }
            }
        }

        void CreateTeacherClassItem(ClassInfo data)
        {
            ClassInfoItem item = new ClassInfoItem(DataModel.CreateDatas(data));
            item.Created(Content, () =>
            {
                item.Show();
                // The details button builds a TaskInfoList that the GetTotalTask callback fills.
                // It adds that list and the shared NormalData to the item's DataModel and opens
                // the class task view right after issuing the request, not inside its callback.
                item.SetInfoBtn("班级学习详情", (dataModel) =>
                {
                    TaskInfoList taskInfoList = new TaskInfoList();
                    System.Collections.Generic.List<TaskInfo> taskinfo = new System.Collections.Generic.List<TaskInfo>();
                    Controller.Call<Routes>().GetTotalTask((infoes) =>
                    {
                        ViewWrapper.LoadingState(true);
                        foreach (TaskInfo info in infoes)
                        {
                            taskinfo.Add(info);
                        }
                        taskInfoList.list = taskinfo;
                        ViewWrapper.LoadingState(false);
                    });
                    dataModel.AddData(taskInfoList);
                    dataModel.AddData(normal);
                    Controller.Call<Page>().ToClassTaskView(this, dataModel);
                }, true, true);
                item.SetMgerBtn("班级管理", (dataModel) =>
                {
                    Controller.Call<Page>().ToClassManager(this, dataModel);
                }, true, true);
                // The unread mark on the management button shows only when there are pending
                // applications and the user is the class's SuperMger.
                if (data.ApplyCount > 0 && data.ClassIdentityType == ClassIdentityType.SuperMger)
                {
                    item.SetMgerMSG();
                }
                item.gameObject.AddComponent<ScrollItem>();
            });
        }
    }
}
