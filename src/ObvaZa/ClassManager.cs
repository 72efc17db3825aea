/*
 * Runs a class management screen. Initialize reads ClassInfo, keeps the header labels' prefab text
 * as captions and fills them once the teacher's data arrives. It then queues a title dropdown
 * whose options depend on the user's role in the class. Each OnEnable rebuilds a striped member
 * table, one row per user, each with a swipe limit and a confirmed delete button, and records each
 * row in userDic. GetUserCheck and UnClassUser use that map to remove every checked member with
 * one request each.
 */
namespace ObvaZa
{
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using BralaDor;
    using RabbitSQLite;
    using System;
    using System.Collections.Generic;

    public class ClassManager : ScrollView, IAutomationField
    {
        [ViewField]
        private Text Name, School, Course, Major, ClassID;
        [ViewField]
        private Image teaIco;

        ClassInfo classInfo;
        UserApplyInfo applyInfo;

        BralaDor.Table table;

        /// <summary>
        /// Row-to-member map, filled as rows are built. GetUserCheck reads it to find checked rows.
        /// </summary>
        Dictionary<RectTransform, UserInfo> userDic;

        public ClassManager(string name) : base(name)
        {
            this.DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            userDic = new Dictionary<RectTransform, UserInfo>();
            classInfo = data.GetData<ClassInfo>();
            // The prefab texts are read before the labels are cleared, so the callback can write
            // caption plus value.
            string nStr = Name.text;
            string sStr = School.text;
            string mStr = Major.text;
            string cStr = ClassID.text;

            Name.text = School.text = Major.text = ClassID.text = string.Empty;

            Controller.Call<Routes>().GetTeacherInfo(classInfo.TeaID, info =>
             {
                 UserMger.Ins.LoadUserHeadIco(info, teaIco);
                 Name.text = nStr + info.RealName;
                 School.text = sStr + classInfo.College;
                 Major.text = mStr + classInfo.MajorName;
                 // String concatenation, not addition: Sid 12 and Cid 5 give "125" after the
                 // caption.
                 ClassID.text = cStr + info.Sid.ToString() + classInfo.Cid.ToString();
             });

            applyInfo = new UserApplyInfo();
            TitleName = classInfo.ClassName + "管理";
            customAction += view =>
            {
                GameObject plus = ViewWrapper.Title.SetCustom(TitleCustom.Right, "ViewItem/NormalItem/Plus");
                RabbitDropdown dd = plus.GetComponent<RabbitDropdown>();
                // Option order fixes the indexes handled below. Index 0 shares the QR view. Only a
                // SuperMger also gets 1 (通知), which opens the apply list, and 2, which edits class
                // details.
                dd.options.Add(new Dropdown.OptionData("分享二维码"));
                if (classInfo.ClassIdentityType == ClassIdentityType.SuperMger)
                {
                    dd.options.Add(new Dropdown.OptionData("通知"));
                    dd.options.Add(new Dropdown.OptionData("修改资料"));
                }

                // Option 1 is flagged from the cached apply count first. GetApplyUsers then
                // replaces applyInfo.array and flags it again if the reply is non-empty.
                if (classInfo.ApplyCount > 0 && classInfo.ClassIdentityType == ClassIdentityType.SuperMger)
                {
                    applyInfo.array = classInfo.array;
                    dd.SetMSG(1, true);
                }
                Controller.Call<Routes>().GetApplyUsers(classInfo.Cid, datas =>
                {
                    applyInfo.array = datas;
                    if (datas.Length > 0 && classInfo.ClassIdentityType == ClassIdentityType.SuperMger)
                    {
                        dd.SetMSG(1, true);
                    }
                });
                // 80 per option plus 15: one option gives 95, three give 255.
                dd.SetHeight(dd.options.Count * 80 + 15);

                dd.onDropDown.AddListener(g =>
                {
                    Vector2 vc = g.GetComponent<RectTransform>().sizeDelta;
                    g.GetComponent<RectTransform>().sizeDelta = new Vector2(vc.x, vc.y + 15);
                });
                dd.onValueChanged.AddListener(index =>
                {
                    switch (index)
                    {
                        case 0:
                            ShareQRView();
                            break;
                        case 1:
                            GotoApplyView();
                            break;
                        case 2:
                            ReClassInfo();
                            break;
                        default:
                            break;
                    }
                });
            };
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            LoadNormalData();
        }

        public override void LoadNormalData()
        {
            base.LoadNormalData();
            // Old content is removed at once, so re-enabling does not stack a second table.
            UnityUtility.ClearImmediate(scrollRect.content, true);
            table = new Table("ManagerTable");
            table.style = TableStyle.striped;
            table.Created(scrollRect.content, () =>
            {
                table.Show();
                RectTransform root = table.CreateHtr();
                // The header's AllCheck toggle copies its state to the Check toggle of every row
                // in column 0.
                root.FindFree<Toggle>("AllCheck").onValueChanged.AddListener(state =>
                {
                    table.GetCol(0).ForEach(rt =>
                    {
                        rt.FindChild<Toggle>("Check").isOn = state;
                    });
                });
                Controller.Call<Routes>().GetUserInfoByClass(classInfo.Cid, users =>
                {
                    // Collects member IDs as "3,7," with a trailing comma; the string is only
                    // logged after the loop.
                    string TmpID=string.Empty;
                    foreach (UserInfo user in users)
                    {
                        TmpID+=user.ID+",";
                        RectTransform rt = table.CreateBtr();

                        // Row layout: child 0 holds the delete button, and child 2 holds the head
                        // icon, the name text (its child 1) and the student number text (its child
                        // 2). An empty SNO leaves the prefab text in place.
                        UserMger.Ins.LoadUserHeadIco(user, rt.GetChild(2).FindChild<Image>(string.Empty));
                        rt.GetChild(2).GetChild(1).GetComponent<Text>().text = user.RealName;
                        if (!string.IsNullOrEmpty(user.SNO))
                        {
                            rt.GetChild(2).GetChild(2).GetComponent<Text>().text = "学号:" + user.SNO;
                        }

                        ScrollDragItem scDrag = rt.GetChild(2).gameObject.AddComponent<ScrollDragItem>();
                        // The row content can slide by at most the width of child 0, the element
                        // holding the delete button.
                        scDrag.SetMaxDragX((int)rt.GetChild(0).GetComponent<RectTransform>().rect.width);

                        rt.GetChild(0).GetComponent<Button>().onClick.AddListener(() =>
                        {
                            // One callback sends the removal request and the other is empty. On
                            // success the row is destroyed at once; on failure the member's name
                            // goes into an error modal.
                            ModalUtility.ImageModal(string.Format("是否要删除{0}?", user.RealName), null, () =>
                            {
                                Controller.Call<Routes>().UnClassUser(classInfo.Cid, user.ID, data =>
                                {
                                    if (data.Success())
                                    {
                                        UnityEngine.Object.DestroyImmediate(rt.gameObject);
                                    }
                                    else
                                    {
                                        string str = user.RealName;
                                        ModalUtility.NormalModal(string.Format("删除 {0} 失败", str));
                                    }
                                });
                            }, () => { });
                        });
                        this.userDic.Add(rt, user);
                    }
                    Debug.LogError(TmpID);
                });
            });
        }

        /// <summary>
        /// Maps user ID to row for every row whose Check toggle under child 0 is on. Two rows with
        /// the same user ID would make Add throw.
        /// </summary>
        Dictionary<int, RectTransform> GetUserCheck()
        {
            Dictionary<int, RectTransform> dic = new Dictionary<int, RectTransform>();
            foreach (KeyValuePair<RectTransform, UserInfo> item in userDic)
            {
                Toggle t = item.Key.GetChild(0).FindChild<Toggle>("Check");
                if (t.isOn)
                {
                    dic.Add(item.Value.ID, item.Key);
                }
            }
            return dic;
        }

        /// <summary>
        /// Sends one removal per checked user and handles each reply on its own, so some rows can
        /// vanish while others report failure. The failure text reads the name from child 1 of the
        /// row.
        /// </summary>
        void UnClassUser()
        {
            int cID = classInfo.Cid;
            foreach (var item in GetUserCheck())
            {
                Controller.Call<Routes>().UnClassUser(cID, item.Key, data =>
                {
                    if (data.Success())
                    {
                        UnityEngine.Object.DestroyImmediate(item.Value.gameObject);
                    }
                    else
                    {
                        string str = item.Value.GetChild(1).FindChild<Text>(string.Empty).text;
                        ModalUtility.NormalModal(string.Format("删除 {0} 失败", str));
                    }
                });
            }
        }

        void ReClassInfo()
        {
            Controller.Call<Page>().ToReClassView(this, DataModel.CreateDatas(classInfo));
        }

        void ShareQRView()
        {
            Controller.Call<Page>().ToShareClass(this, DataModel.CreateDatas(classInfo));
        }

        /// <summary>
        /// YieldReturn waits for applyInfo to be non-null before opening the apply list with the
        /// class and apply data. Initialize already creates applyInfo.
        /// </summary>
        void GotoApplyView()
        {
            RabbitUtility.YieldReturn(() => !(applyInfo == null), () =>
            {
                Controller.Call<Page>().ToApplyListView(this, DataModel.CreateDatas(classInfo, applyInfo));
            });
        }

        /// <summary>
        /// Adds a Text from the prefab path under the row's child at the given index and sets its
        /// text.
        /// </summary>
        void CreateTabelText(RectTransform rt, int index, string value)
        {
            Transform raw = rt.GetChild(index);
            Text txt = raw.AddChild<Text>("ViewItem/NormalItem/Table/Text");
            txt.text = value;
        }
    }
}
