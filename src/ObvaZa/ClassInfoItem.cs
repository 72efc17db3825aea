/*
 * Card for one class in a list, driven by the ClassInfo in its data model. Initialize hooks the
 * ScrollDragItem on MainShow so a tap routes through MainShowClick. It also stores the manager
 * button width used later for the drag limit, and fills the labels and Mine/Follow badges from the
 * user's identity. InitSchoolClassData then sets up the slide-out buttons and their drag range for
 * teachers or students. Class membership is decided by splitting comma-separated ID lists and
 * matching the current user's ID as text.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using BralaDor;

namespace ObvaZa
{
    public class ClassInfoItem : ViewItem, IAutomationField
    {
        [ViewField]
        Image Image;
        [ViewField]
        Image Mine, Follow;
        [ViewField]
        Text Job, Class, EnrolmentTime, CreateTeacher;
        [ViewField]
        Button InfoBtn, MgerBtn;
        [ViewField]
        RectTransform MainShow;
        [ViewField]
        Scrollbar ScrollbarHor;
        ClassInfo classInfo;
        int Uid;
        LayoutElement BtnsLayout, MiddleLayout;
        ScrollDragItem Scrolldrag;
        int BtnWidth;
        [ViewField]
        GameObject MSG;

        public ClassInfoItem(DataModel data)
        {
            this.data = data;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            Scrolldrag = MainShow.GetComponent<ScrollDragItem>();
            Scrolldrag.BtnClick += MainShowClick;
            // Captured once here; SetDragX multiplies it by the number of visible buttons to get
            // how far MainShow may be dragged.
            BtnWidth = (int)MgerBtn.GetComponent<RectTransform>().rect.width;
            ahp.GetComponent<Image>().raycastTarget = true;
            classInfo = data.GetData<ClassInfo>();
            Uid = UserMger.Ins.User.ID;
            // Labels are appended with +=, so each keeps whatever text it already holds as a
            // prefix; an empty College shows "--".
            Job.text += string.IsNullOrEmpty(classInfo.College)?"--":classInfo.College;
            EnrolmentTime.text += classInfo.GetCreateDate();
            Class.text +=classInfo.ClassName;
            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
            {
                // A teacher who is not the class's TeaID gets no badge and no creator text change
                // here.
                if (Uid == classInfo.TeaID)
                {
                    if (classInfo.ClassIdentityType == ClassIdentityType.SuperMger)
                    {
                        Mine.gameObject.SetActive(true);
                        CreateTeacher.text += classInfo.RealName;
                    }
                    else
                    {
                        Follow.gameObject.SetActive(true);
                        // Non-super managers get the label replaced, not appended, with a fixed
                        // prefix and the name.
                        CreateTeacher.text = "管理人:"+ classInfo.RealName;
                    }
                }
            }
            else
            {
                CreateTeacher.text += classInfo.RealName;
                Mine.gameObject.SetActive(false);
                Follow.gameObject.SetActive(false);
            }
            if (!string.IsNullOrEmpty(classInfo.Headpath))
            {
                // The image is set to white before loading so the loaded icon shows without a
                // tint; with no Headpath the Image keeps its current color.
                Image.color = Color.white;
                UserMger.Ins.LoadClassHeadIco(classInfo, Image);
            }
        }

        void MainShowClick(ScrollDragItem item)
        {
            // CurrentPanel 1 always opens class chat, 2 depends on membership, and any other value
            // does nothing on tap.
            switch (classInfo.CurrentPanel)
            {
                case 1:
                    Controller.Call<Page>().ToChatClassView(this, data);    
                    break;
                case 2:
                    if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
                    {
                        string[] strs = classInfo.TeaIDs.Split(',');
                        // Matching is by exact string: TeaIDs "12,34" matches Uid 34 but not 3.
                        if (strs.Contains(Uid.ToString()))
                        {
                            Controller.Call<Page>().ToChatClassView(this, data);
                        }
                        else
                        {
                            Controller.Call<Page>().ToLookClass(this, data);
                        }
                    }
                    if (UserMger.Ins.User.IdentityType == IdentityType.Student)
                    {
                        string[] strs = null;
                        // A student with no StuIDs goes to the look view, a listed student goes to
                        // chat, and an unlisted student with a non-empty list gets no navigation.
                        if (string.IsNullOrEmpty(classInfo.StuIDs))
                        {
                            Controller.Call<Page>().ToLookClass(this, data);
                        }
                        else
                        {
                            strs = classInfo.StuIDs.Split(',');
                            if (strs.Contains(Uid.ToString()))
                            {
                                Controller.Call<Page>().ToChatClassView(this, data);
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        public override void Show()
        {
            ahp.SetActive(true);
        }

        /// <summary>
        /// Sets the button label on its child Text and adds a click listener that passes this
        /// item's data to action. A null action adds a listener that does nothing, and each call
        /// adds one more listener.
        /// </summary>
        public void SetInfoBtn(string name, UnityAction<DataModel> action, bool state = true, bool interactable = true)
        {
            InfoBtn.FindChild<Text>(string.Empty).text = name;
            InfoBtn.onClick.AddListener(()=> {
                if (action != null)
                    action(data);
            });
            InfoBtn.gameObject.SetActive(state);
            InfoBtn.interactable = interactable;
        }

        /// <summary>
        /// Same pattern as SetInfoBtn for the manager button: set the label, add a listener
        /// forwarding data to action when it is non-null, then set visibility from state.
        /// </summary>
        public void SetMgerBtn(string name, UnityAction<DataModel> action, bool state = true, bool interactable =true)
        {
            MgerBtn.FindChild<Text>(string.Empty).text = name;
            MgerBtn.onClick.AddListener(()=> {
                if(action!=null)
                    action(data);
            });
            MgerBtn.gameObject.SetActive(state);
            InfoBtn.interactable = interactable;
        }
        public void SetMgerMSG()
        {
            MSG.SetActive(true);
        }

        public void FollowClass()
        {
            // Sends the follow request for this user and class; a successful result shows the
            // first message and any other result shows the second.
            Controller.Call<Routes>().TeacherFollow(
                UserMger.Ins.User.ID, 
                classInfo.Cid , (ResultData data)=> {
                    if (data.Success())
                    {
                        ModalUtility.NormalModal("关注成功！");
                    }
                    else
                    {
                        ModalUtility.NormalModal("已关注！");
                    }
                });
        }

        public void InitSchoolClassData()
        {
            // Replaces rather than appends the creator label, overriding what Initialize wrote.
            CreateTeacher.text = "创建人: "+classInfo.RealName;
            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
            {
                if (Uid == classInfo.TeaID)//我创建的
                {
                    InfoBtn.gameObject.SetActive(true);
                    if (classInfo.ClassIdentityType == ClassIdentityType.SuperMger)
                    {
                        InfoBtn.FindChild<Text>(string.Empty).text = "我的班级";
                    }
                    else
                    {
                        InfoBtn.FindChild<Text>(string.Empty).text = "已关注";
                        Follow.gameObject.SetActive(true);
                    }
                    // In this handler, only a teacher viewing a SuperMger class reaches
                    // ClassManager; everyone else gets the look view, and DoLerp then slides the
                    // card back.
                    SetMgerBtn("查看", (DataModel dataModel) =>
                    {
                        if (UserMger.Ins.User.IdentityType == IdentityType.Teacher && classInfo.ClassIdentityType == ClassIdentityType.SuperMger)
                        {
                            Controller.Call<Page>().ToClassManager(this, dataModel);
                        }
                        else
                        {
                            Controller.Call<Page>().ToLookClass(this, dataModel);
                        } 
                        DoLerp();
                    },true,false);
                }
                else
                {
                    string[] strs = classInfo.TeaIDs.Split(',');
                    if (strs.Contains(Uid.ToString()))//管理老师
                    {
                        InfoBtn.gameObject.SetActive(true);
                        InfoBtn.FindChild<Text>(string.Empty).text = "已关注";
                        Follow.gameObject.SetActive(true);
                        SetMgerBtn("查看", (DataModel dataModel) =>
                        {
                            if (UserMger.Ins.User.IdentityType == IdentityType.Teacher && classInfo.ClassIdentityType == ClassIdentityType.SuperMger)
                            {
                                Controller.Call<Page>().ToClassManager(this, dataModel);
                            }
                            else
                            {
                                Controller.Call<Page>().ToLookClass(this, dataModel);
                            }
                            DoLerp();
                        }, true, false);
                    }
                    else//没有加入过
                    {
                        // A teacher not linked to the class gets a view button that only asks them
                        // to follow first, and an InfoBtn that sends the follow request.
                        SetMgerBtn("查看", (DataModel dataModel) =>
                        {
                            ModalUtility.NormalModal("请先关注班级");
                            DoLerp();
                        }, true, true);
                        SetInfoBtn("关注班级", (DataModel dataModel) =>  {
                            FollowClass();
                        }, true, true);
                    }
                }
                // Teachers expose two buttons, so the drag limit is twice BtnWidth, e.g. 120 * 2 =
                // 240.
                SetDragX(2);
            }

            if(UserMger.Ins.User.IdentityType == IdentityType.Student)
            {
                // Hides the manager button first; the branches below show it again with either the
                // joined or the apply setup.
                SetMgerBtn(null, null, false,true);
                string[] strs = null;
                bool contan = false;
                if (!string.IsNullOrEmpty(classInfo.StuIDs))
                {
                    strs = classInfo.StuIDs.Split(',');
                    contan = strs.Contains(Uid.ToString());
                }
                else
                {
                    contan = false;
                }
                if (contan)//已加入
                {
                    MgerBtn.gameObject.SetActive(true);
                    MgerBtn.interactable = false;
                    MgerBtn.FindChild<Text>(string.Empty).text = "已加入";
                }
                else//可以申请加入
                {
                    SetMgerBtn("申请加入", (DataModel dataModel) => {
                        ApplyClass();
                    }, true, true);
                }
                SetDragX(1);
            }
        }

        void ApplyClass()
        {
            // Disables MgerBtn before sending so further taps do not send again; the request
            // carries no callback, so its result is not handled here.
            MgerBtn.interactable = false;
            Controller.Call<Routes>().ApplyClass(classInfo.Cid, Uid,null);
        }
        /// <summary>
        /// 计算宽度
        /// </summary>
        /// <param name="BtnCount"></param>
        public void SetDragX(int BtnCount)
        {
            // Students get one button and teachers two, so the limit is BtnWidth times that count.
            Scrolldrag.SetMaxDragX(BtnWidth * BtnCount);
        }
        /// <summary>
        /// 恢复ShowMain位置
        /// </summary>
        public void DoLerp()
        {
            // Delegates to the ScrollDragItem; the button handlers above call this after
            // navigating.
            Scrolldrag.DoLerp();
        }
    }
}
