/*
 * Class detail page that shows the teacher's name, school, major and a class code, and lists the
 * class's students in a striped table. Initialize loads the ClassInfo and the current user's ID.
 * When CurrentPanel is 2 and the user is a teacher not listed in TeaIDs, or a student not listed
 * in StuIDs, single chat is turned off and a title-bar dropdown offers to follow the class or
 * apply to join. The toSingleChat flag is read when a student row is clicked, not when rows are
 * built, so setting it after LoadNormalData still takes effect.
 */
using System.Linq;
using BralaDor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{

	public class LookClass: ScrollView,IAutomationField
	{
        [ViewField]
        private Text Name;
        [ViewField]
        private Text School;
        [ViewField]
        private Text Course;
        [ViewField]
        private Text Major;
        [ViewField]
        private Text ClassID;
        [ViewField]
        private Image teaIco;

        private ClassInfo classInfo;
        private int Uid;
        //是否可以单聊
        private bool toSingleChat = true;//默认可以单聊
		public LookClass(string name):base(name)
		{
            DontCache = true;
		}

		protected override void Initialize(GameObject go)
		{
			base.Initialize(go);
            Uid = UserMger.Ins.User.ID;
            classInfo = data.GetData<ClassInfo>();
            LoadNormalData();

            // The membership checks only run when CurrentPanel is 2. Any other value leaves single
            // chat on and adds no dropdown.
            if (classInfo.CurrentPanel == 2)
            {
                //老师
                if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
                {
                    // TeaIDs is a comma list matched by whole entries. For example, "3,7,12"
                    // contains Uid 7 but not Uid 1.
                    string[] Tea = classInfo.TeaIDs.Split(',');
                    if (!Tea.Contains(Uid.ToString()))
                    {
                        toSingleChat = false;
                        CreateTeacherPlus();
                    }
                }
                //学生
                if (UserMger.Ins.User.IdentityType == IdentityType.Student)
                {
                    // An empty StuIDs means the user cannot be listed, so the join dropdown is
                    // added directly. The return skips splitting an empty string.
                    if (string.IsNullOrEmpty(classInfo.StuIDs))
                    {
                        toSingleChat = false;
                        CreateStudentPlus();
                        return;
                    }
                    string[] Stu = classInfo.StuIDs.Split(',');
                    if (!Stu.Contains(Uid.ToString()))
                    {
                        toSingleChat = false;
                        CreateStudentPlus();
                    }
                }
            }
        }
        public override void LoadNormalData()
        {
            base.LoadNormalData();
            // The labels' existing texts are kept as prefixes and the labels are cleared until
            // GetTeacherInfo answers. Each value is then appended to its prefix.
            string _name = Name.text;
            string _school = School.text;
            string _major = Major.text;
            string _classID = ClassID.text;
            Name.text = ClassID.text = School.text = Major.text = string.Empty;
            //课程名称
            Controller.Call<Routes>().GetTeacherInfo(classInfo.TeaID, (info) => {
                UserMger.Ins.LoadUserHeadIco(info, teaIco);
                Name.text = _name + info.RealName;
                School.text = _school + classInfo.College;
                Major.text = _major + classInfo.MajorName;
                // Sid and Cid are joined as text, not added. For example, Sid 12 and Cid 5 give
                // "125".
                ClassID.text = _classID + info.Sid.ToString()+ classInfo.Cid.ToString();
            });
            TitleName = classInfo.ClassName;

            //创建表格
            Table table = new Table("LookTable");
            table.style =TableStyle.striped;
            table.Created(scrollRect.content,()=> {
                //显示表格
                table.Show();

                // The header row is created before the student request, so it sits above every
                // student row.
                RectTransform item = table.CreateHtr();

                Controller.Call<Routes>().GetUserInfoByClass(classInfo.Cid, (users) => {
                    // An empty class still shows the header, and a modal reports that there are no
                    // students.
                    if(users.Length<1)
                    {
                        ModalUtility.NormalModal("当前班级暂无学生");
					}
                    foreach(UserInfo user in users)
                    {
                        RectTransform item2 = table.CreateBtr();
                        // Every listed user is marked as Student before LoadUserHeadIco is called.
                        user.IdentityType = IdentityType.Student;
                        // The row's first child holds the head image under its own first child,
                        // the name in the second child and the student number in the third. The
                        // number label stays untouched when SNO is empty.
                        UserMger.Ins.LoadUserHeadIco(user,item2.GetChild(0).FindChild<Image>(string.Empty));
                        item2.GetChild(0).GetChild(1).GetComponent<Text>().text = user.RealName;
                        if(!string.IsNullOrEmpty(user.SNO))
                        {
                            item2.GetChild(0).GetChild(2).GetComponent<Text>().text = "学号:"+user.SNO;
						}
                        item2.GetChild(0).GetComponent<Button>().onClick.AddListener(()=> {
                            // Non-members can see the list but cannot open a single chat.
                            if(!toSingleChat)
                            {
                                return;
                            }
                            ClassChatInfo chat = new ClassChatInfo();
                            chat.Uid = user.ID;
                            chat.RealName = user.RealName;
                            chat.HeadPath = user.Headpath;
                            Controller.Call<Page>().ToChatSingleView(this, DataModel.CreateDatas(chat));
                        }); 
                    }
                });
            });
        }
        //创建表格
        private void CreateTabelText(RectTransform rt,int index,string value)
        {
            // Adds a Text built from the "ViewItem/NormalItem/Table/Text" resource under the child
            // of rt at position index, then sets its text.
            Transform pTransform = rt.GetChild(index);
            Text text = RabbitUtility.AddChild<Text>(pTransform, "ViewItem/NormalItem/Table/Text");
            text.text = value;
        }
        private void CreateTeacherPlus()
        {
            // Adds to customAction a handler that places the Plus dropdown on the right side of
            // the title bar, with a single follow option.
            customAction += (view) => {
                var go = ViewWrapper.Title.SetCustom(TitleCustom.Right, "ViewItem/NormalItem/Plus");
                RabbitDropdown dropdown = go.GetComponent<RabbitDropdown>();
                dropdown.options.Add(new Dropdown.OptionData("添加关注"));
                // The height is 80 per option plus 15; one option gives 95.
                dropdown.SetHeight(dropdown.options.Count * 80f+15);
                dropdown.onDropDown.AddListener((GameObject go1) =>
                {
                    var size = go1.GetComponent<RectTransform>().sizeDelta;
                    // Each time the list opens, its height grows by 15.
                    go1.GetComponent<RectTransform>().sizeDelta = new Vector2(size.x, size.y + 15);
                });
                dropdown.onValueChanged.AddListener(delegate (int index)
                {
                    switch(index)
                    {
                        case 0:
                            //添加关注
                            Controller.Call<Routes>().TeacherFollow(UserMger.Ins.User.ID, classInfo.Cid, (data) => {
                                // Any unsuccessful follow result is reported as "already
                                // followed".
                                if (data.Success())
                                {
                                    ModalUtility.NormalModal("关注成功！");
                                }
                                else
                                {
                                    ModalUtility.NormalModal("已关注！");
                                }
                            });
                            break;
                    }
                });
            };
        }
        private void CreateStudentPlus()
        {
            customAction += (view) => {
                var go = ViewWrapper.Title.SetCustom(TitleCustom.Right, "ViewItem/NormalItem/Plus");
                RabbitDropdown dropdown = go.GetComponent<RabbitDropdown>();
                dropdown.options.Add(new Dropdown.OptionData("申请加入"));
                dropdown.SetHeight(dropdown.options.Count * 80f + 15);
                dropdown.onDropDown.AddListener((GameObject go1) =>
                {
                    var size = go1.GetComponent<RectTransform>().sizeDelta;
                    go1.GetComponent<RectTransform>().sizeDelta = new Vector2(size.x, size.y + 15);
                });
                dropdown.onValueChanged.AddListener(delegate (int index)
                {
                    switch (index)
                    {
                        case 0:
                            //申请加入
                            Controller.Call<Routes>().ApplyClass(classInfo.Cid, UserMger.Ins.User.ID, null);
                            break;
                    }
                });
            };
        }
    }
}
