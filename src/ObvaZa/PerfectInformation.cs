/*
 * Registration form for a new user, writing every choice into a shared UserInfo taken from the
 * view's data. Initialize binds the controls and loads grades, and schools, majors and courses are
 * fetched when the user asks for them. The student toggle switches between a student layout and a
 * teacher layout that adds a course picker. Pressing complete first requires a valid name;
 * CollectionData then copies the inputs into the UserInfo, and the record goes to Routes.Register
 * only if it verifies. Success opens the completion page and reports the registration to AnalySDK,
 * and failure shows a message chosen by error code.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using BralaDor;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;
using System;

namespace ObvaZa
{
    public class PerfectInformation : ScrollView, IAutomationField
    {
        [ViewField] Button complete;
        [ViewField] InputField name;
        [ViewField] InputField SNO;
        [ViewField] InputField course;
        [ViewField] Toggle stu;
        [ViewField] Toggle tea;
        [ViewField] Dropdown sex;
        [ViewField] Dropdown grade;
        /// <summary>
        /// Grade IDs in the same order as the grade dropdown options, so grade.value indexes it; it
        /// stays null until GetGrade answers.
        /// </summary>
        int[] gradeIds;
        [ViewField] Button school;
        [ViewField] Button major;
        [ViewField] RectTransform InlineItem;
        [ViewField] Image headIco;
        [ViewField] Image userIco;
        [ViewField] Text Tip;
        /// <summary>
        /// courseSelect holds the clickable course list and courseOutput the plain names, with
        /// selected ones wrapped in a color tag; InlineCourse rebuilds both on each major choice.
        /// </summary>
        InlineText courseSelect;
        Text courseOutput;
        UserInfo userInfo;
        /// <summary>
        /// Selected courses, keyed by course ID as a string and valued by course name; the keys
        /// become UserInfo.CourseIDs for teachers.
        /// </summary>
        Dictionary<string, string> courseIDs;
        string HeadIcoPath;
        /// <summary>
        /// True only while the name input holds one to ten characters that all pass the
        /// Chinese-character check; it starts false, so complete is refused until the name is
        /// edited into a valid value.
        /// </summary>
        bool nameInv;


        public PerfectInformation(string name) : base(name)
        {
            TitleName = "完善资料";
            NoTitle = true;
            IsGroup = ViewGroup.Register;
            DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            RabbitScrollRect scrollRect = aik.GetComponent<RabbitScrollRect>();
            scrollRect.CanTopClamped = true;
            userInfo = data.GetData<UserInfo>();
            // Called directly because setting isOn to the value it already has raises no
            // onValueChanged, so the layout would otherwise stay unset when the toggle starts on.
            ChangeType(true);
            stu.onValueChanged.AddListener(ChangeType);
            stu.isOn = true;
            stu.Select();

            courseIDs = new Dictionary<string, string>();


            complete.onClick.AddListener(
              delegate
              {
                  if (!nameInv)
                  {
                      ModalUtility.NormalModal("请检查注册信息");
                      return;
                  }
                  if (CollectionData())
                  {
                      Debug.Log("注册用户信息" + userInfo.ToJson());
                      Controller.Call<Routes>().Register(userInfo, (data) =>
                     {
                         if (data.Success())
                         {

                             // The returned record takes its Credential from the local userInfo
                             // before it is passed to the completion page.
                             UserInfo info = data.json.ConvertJson<UserInfo>();
                             info.Credential = userInfo.Credential;
                             Controller.Call<Page>().ToCompleteRegister(this, DataModel.CreateDatas(info));

                             //统计中导入数据
                             com.analysdk.unity3d.ALSDKUser user;
                             // The analytics record and its custom properties are read from
                             // UserMger.Ins.User, not from the response parsed above.
                             user = new com.analysdk.unity3d.ALSDKUser(UserMger.Ins.User.ID.ToString(), UserMger.Ins.User.IdentityType.ToString(), UserMger.Ins.User.LoginType.ToString(), com.analysdk.unity3d.ALSDKUser.ActionType.ACOUNT_REGIST);
                             user.nickName = UserMger.Ins.User.RealName;
                             user.userType = UserMger.Ins.User.IdentityType.ToString();
                             //追加的项目
                             Hashtable Map = new Hashtable();
                             // Hashtable.Add throws on a repeated key, so each property name here
                             // must stay distinct.
                             Map.Add("课程", UserMger.Ins.User.CourseIDs);
                             Map.Add("年级", UserMger.Ins.User.GradeID);
                             Map.Add("UserID", UserMger.Ins.User.ID);
                             Map.Add("Identifier", UserMger.Ins.User.Identifier);
                             Map.Add("身份", UserMger.Ins.User.IdentityType);
                             Map.Add("最后一次登录IP", UserMger.Ins.User.LastIP);
                             Map.Add("登录方式", UserMger.Ins.User.LoginType);
                             Map.Add("专业ID", UserMger.Ins.User.MajorID);
                             Map.Add("专业名称", UserMger.Ins.User.MajorName);
                             Map.Add("名字", UserMger.Ins.User.Name);
                             Map.Add("真实名字", UserMger.Ins.User.RealName);
                             Map.Add("注册IP", UserMger.Ins.User.RegIP);
                             Map.Add("注册时间", UserMger.Ins.User.RegTime);
                             Map.Add("学校", UserMger.Ins.User.SchoolName);
                             Map.Add("性别", UserMger.Ins.User.Sex);
                             Map.Add("学校ID", UserMger.Ins.User.Sid);
                             Map.Add("SNO", UserMger.Ins.User.SNO);


                             user.customProperties = Map;
                             Hashtable MapI = user.HashtableValue();
                             com.analysdk.unity3d.AnalySDK.userRegist(user);
                         }
                         else
                         {
                             // OutOfRange names the role from the submitted IdentityType,
                             // DuplicationData means the account already exists, and any other
                             // code is shown as its number.
                             switch (data.GetErrorCode())
                             {
                                 case ServerErrorCode.OutOfRange:
                                     ModalUtility.NormalModal(string.Format("注册失败！该学校{0}注册限额已用完。", userInfo.IdentityType == ObvaZa.IdentityType.Student ? "学生" : "老师"));
                                     break;
                                 case ServerErrorCode.DuplicationData:
                                     ModalUtility.NormalModal("注册失败！已存在该账户。");
                                     break;
                                 default:
                                     ModalUtility.NormalModal("注册失败！code:" + data.GetErrorCode().ToString());
                                     break;
                             }
                         }
                     });
                  }
                  else
                  {
                      ModalUtility.NormalModal("请填写完整的信息！");
                  }
              });

            school.onClick.AddListener(
                () =>
                {
                    Controller.Call<Routes>().GetSchool(
                                (datas) =>
                                {
                                    SearchData sdata = new SearchData();
                                    LayerInfo lyinfo = new LayerInfo();
                                    lyinfo.Name = "选择学校";
                                    foreach (var item in datas)
                                    {
                                        // Options are keyed by school ID as a string, so the
                                        // selection callback parses the ID back with ToInt for
                                        // userInfo.Sid.
                                        sdata.NormalData.Add(item.ID.ToString(), item.Name);
                                    }

                                    SearchSelect searchSelect = Controller.Call<Page>().ToSearchSelect(this, DataModel.CreateDatas(lyinfo, sdata));
                                    searchSelect.callBack += (string id, string name) =>
                                    {
                                        school.FindChild<Text>(string.Empty).text = name;
                                        school.FindChild<Text>("Placeholder").gameObject.SetActive(false);
                                        userInfo.Sid = id.ToInt();
                                    };

                                });
                });

            this.name.onValueChanged.AddListener((str) =>
            {
                // Empty text is also invalid, since StrNotAllChinese returns true for null or
                // empty input; the length is capped at ten characters.
                if (StringTool.StrNotAllChinese(str) || str.Length > 10)
                {
                    nameInv = false;
                    Tip.gameObject.SetActive(true);
                }
                else
                {
                    nameInv = true;
                    Tip.gameObject.SetActive(false);
                }
            });


            major.onClick.AddListener(() =>
            {
                Controller.Call<Routes>().GetMajor(
                            (datas) =>
                            {
                                SearchData sdata = new SearchData();
                                LayerInfo lyinfo = new LayerInfo();
                                lyinfo.Name = "选择专业";
                                foreach (var item in datas)
                                {
                                    // Each key packs two values as ID_DID, for example 12_4, so
                                    // one string can carry both through the selection callback.
                                    string mc = item.ID + "_" + item.DID;
                                    sdata.NormalData.Add(mc, item.Name);
                                }

                                SearchSelect searchSelect = Controller.Call<Page>().ToSearchSelect(this, DataModel.CreateDatas(lyinfo, sdata));
                                searchSelect.callBack += (string ids, string name) =>
                                {
                                    major.FindChild<Text>(string.Empty).text = name;
                                    major.FindChild<Text>("Placeholder").gameObject.SetActive(false);
                                    // Splitting 12_4 gives MajorID 12, and 4 becomes the filter
                                    // that InitCourse compares with each course's Mid; courses are
                                    // fetched again on every major choice.
                                    string[] mcs = ids.Split('_');

                                    userInfo.MajorID = mcs[0].ToInt();
                                    Controller.Call<Routes>().GetCourse(
                                        infos => InitCourse(infos,mcs[1].ToInt()));

                                };

                            });
            });


            Controller.Call<Routes>().GetGrade(
               (datas) =>
               {
                   // Grades are sorted by Name before being shown; gradeIds keeps their IDs in
                   // that order.
                   datas = datas.OrderBy(x => x.Name).ToArray();
                   gradeIds = datas.Select(x => x.ID).ToArray();
                   List<string> names = datas.Select(info => info.Name).ToList();
                   // AddOptions appends, so option indexes line up with gradeIds only if the
                   // dropdown starts with no options.
                   grade.AddOptions(names);
               });


        }

        /// <summary>
        /// Rebuilds the course picker for one value of Mid. It clears the typed course text, the
        /// selection map and the old inline item, clones the template child of InlineItem, and
        /// fills it with every course whose Mid equals mid.
        /// </summary>
        void InitCourse(CourseInfo[] datas,int mid)
        {
            course.text = string.Empty;
            courseIDs.Clear();
            InlineItem.ClearImmediate(false);

            var item = InlineItem.AddChild<InlineText>(InlineItem.GetChild(0).gameObject);
            item.gameObject.SetActive(true);
            courseSelect = item;
            courseOutput = item.FindChild<Text>("courseOutput");
            string text = string.Empty;
            string outText = string.Empty;


            foreach (var cinfo in datas)
            {
                if (cinfo.Mid == mid)
                {
                    // Each course becomes a [-ID#Name] token in the clickable text; for courses 7
                    // Math and 9 Art, the output line holds Math and Art, each followed by two
                    // spaces.
                    text += string.Format("[-{0}#{1}]  ", cinfo.ID, cinfo.Name);
                    outText += string.Format("{0}  ", cinfo.Name);
                }
            }
            courseSelect.text = text;
            courseOutput.text = outText;

            // A click toggles one course. If its colored form is already in courseOutput, it is
            // uncolored and removed from courseIDs; otherwise it is colored and added. course.text
            // is then rebuilt as the comma-joined selected names.
            courseSelect.OnHrefClick.AddListener
                (
                (string select,int id) =>
                {
                    // Any color tag is stripped first, so the handler always works from the plain
                    // name.
                    select = select.Replace("<color=#4274E7>", string.Empty).Replace("</color>", string.Empty);
                    string selectColor = string.Format("<color=#4274E7>{0}</color>", select);
                    if (courseOutput.text.Contains(selectColor))
                    {
                        courseOutput.text = courseOutput.text.Replace(selectColor, select);
                        courseIDs.Remove(id.ToString());
                    }
                    else
                    {
                        courseOutput.text = courseOutput.text.Replace(select, selectColor);
                        courseIDs.Add(id.ToString(), select);
                    }

                    string d = string.Join(",", courseIDs.Values.ToArray());
                    course.text = d;
                });
        }

        /// <summary>
        /// state is the student toggle: true hides the course row and course picker and labels SNO
        /// as a student number, while false shows them and labels it as a staff number.
        /// </summary>
        void ChangeType(bool state)
        {
            course.transform.parent.parent.gameObject.SetActive(!state);
            InlineItem.gameObject.SetActive(!state);
            SNO.transform.Find("Label").GetComponent<Text>().text = state ? "学       号 :" : "工       号 :";
        }

        /// <summary>
        /// Copies the form into userInfo and returns userInfo.IsVerify(). Only the teacher branch
        /// writes CourseIDs, as the comma-joined ID keys such as 7,9. GradeID falls back to
        /// grade.value + 1 while gradeIds is null or too short; with gradeIds 5,3,9 and option 2 it
        /// is 9.
        /// </summary>
        bool CollectionData()
        {
            if (stu.isOn)
            {
                userInfo.IdentityType = IdentityType.Student;
            }

            if (tea.isOn)
            {
                userInfo.IdentityType = IdentityType.Teacher;
                userInfo.CourseIDs = string.Join(",", courseIDs.Keys.ToArray());
            }

            userInfo.RealName = name.text;

            // The dropdown index is inverted: option 0 stores Sex 1 and option 1 stores Sex 0.
            userInfo.Sex = 1 - sex.value;
            userInfo.SNO = SNO.text;
            // The chosen grade's ID.
            userInfo.GradeID = gradeIds != null && grade.value < gradeIds.Length ? gradeIds[grade.value] : grade.value + 1;

            if (userInfo.IsVerify())
            {
                return true;
            }

            return false;
        }
    }
}
