/*
 * Form for creating a class. It collects a college, a class name, a description, a grade from a
 * dropdown, a major from a search page and an optional head image into one ClassInfo. Grades load
 * on Initialize, and majors load each time the major button is pressed. The create button checks
 * the form through CollectionData, sends the class to the server and, on success, replaces this
 * view with the class manager for the new class.
 */
using BralaDor;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class CreateClass : ScrollView, IAutomationField
    {
        [ViewField]
        Button create;
        [ViewField]
        Button major;
        [ViewField]
        Button HeadButton;
        [ViewField]
        InputField college;
        [ViewField]
        InputField classname;
        [ViewField]
        InputField classinfo;
        [ViewField]
        Dropdown grade;

        /// <summary>
        /// Built up across the major, head-image and create handlers before it is sent.
        /// </summary>
        ClassInfo classInfo;
        /// <summary>
        /// Runs parallel to the dropdown options, so option index i has the grade ID gradeIds[i].
        /// </summary>
        int[] gradeIds;

        public CreateClass(string name) : base(name)
        {
            TitleName = "创建班级";
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            classInfo = new ClassInfo();
            major.onClick.AddListener(() =>
            {
                // Majors are fetched again on every press, and the search page lists them keyed by
                // the ID as a string.
                Controller.Call<Routes>().GetMajor((datas) =>
                {
                    SearchData data1 = new SearchData();
                    LayerInfo layer = new LayerInfo();
                    layer.Name = "选择专业";
                    foreach (MajorInfo item in datas)
                    {
                        data1.NormalData.Add(item.ID.ToString(), item.Name);
                    }
                    var sview = Controller.Call<Page>().ToSearchSelect(this, DataModel.CreateDatas(layer, data1));
                    sview.callBack += (id, name) =>
                    {
                        UnityUtility.FindChild<Text>(major, string.Empty).text = name;
                        // Once a major is chosen, the placeholder is hidden so the chosen name
                        // shows.
                        UnityUtility.FindChild<Text>(major, "Placeholder").gameObject.SetActive(false);
                        classInfo.MajorID = UnityUtility.ToInt(id);
                        classInfo.MajorName = name;
                    };

                });
            });
            Controller.Call<Routes>().GetGrade((datas) =>
            {
                // Sorting happens before both the IDs and the names are taken, which keeps the two
                // lists in the same order.
                datas = datas.OrderBy(x => x.Name).ToArray();
                gradeIds = datas.Select(x => x.ID).ToArray();
                var list = datas.Select(info => info.Name).ToList();
                grade.AddOptions(list);
            });
            create.onClick.AddListener(() =>
            {
                // The button is disabled while a request is pending and enabled again on each
                // failure path, so the form cannot be sent twice.
                create.interactable = false;
                if (CollectionData() == true)
                {
                    Controller.Call<Routes>().CreateClass(classInfo, data =>
                    {
                        if (data.Success())
                        {
                            // The server returns the new class ID in json, and the creator is
                            // recorded as super manager.
                            classInfo.Cid = UnityUtility.ToInt(data.json);
                            classInfo.ClassIdentityType = ClassIdentityType.SuperMger;
                            // This view is removed before the class manager is opened for the new
                            // class.
                            ViewWrapper.Delete<CreateClass>();
                            Controller.Call<Page>().ToClassManager(this, DataModel.CreateDatas(classInfo));
                        }
                        else
                        {
                            ModalUtility.NormalModal("添加班级失败，请重试！");
                            create.interactable = true;
                        }
                    });
                }
                else
                {
                    ModalUtility.NormalModal("请填写完整的信息！");
                    create.interactable = true;
                }
            });
            UnityUtility.SetClick(HeadButton, OpenPhoto);
        }

        /// <summary>
        /// Writes every field into classInfo first and only then checks the college and class name.
        /// A false result still leaves the other fields written.
        /// </summary>
        bool CollectionData()
        {
            classInfo.TeaID = UserMger.Ins.User.ID;
            classInfo.College = college.text;
            classInfo.ClassName = classname.text;
            // The chosen grade's ID.
            classInfo.GradeID = gradeIds != null && grade.value < gradeIds.Length ? gradeIds[grade.value] : grade.value + 1;
            classInfo.ClassContent = classinfo.text;
            classInfo.Sid = UserMger.Ins.User.Sid;
            if (string.IsNullOrEmpty(classInfo.College) || string.IsNullOrEmpty(classInfo.ClassName))
            {
                return false;
            }
            return true;
        }

        void OpenPhoto(Button btn)
        {
            DevMger.ins.OpenPhoto((path) =>
            {
                // An empty path, such as a cancelled pick, is ignored.
                if (string.IsNullOrEmpty(path) == false)
                {
                    HeadIcoInfo info = new HeadIcoInfo();
                    info.path = path;
                    var iview = Controller.Call<Page>().ToHeadIcoView(this, DataModel.CreateDatas(info));
                    iview.callBack += headPath =>
                    {
                        if (string.IsNullOrEmpty(headPath) == false)
                        {
                            // Sets the head path and preview only when the head view returns a
                            // non-empty path. It is sent to the server with the rest of the form
                            // on create.
                            classInfo.Headpath = headPath;
                            UserMger.Ins.LoadClassHeadIco(classInfo, HeadButton.GetComponent<Image>());
                        }
                    };
                }
            });
        }
    }


    /// <summary>
    /// 头像储存放大的信息结构
    /// </summary>
    public class HeadIcoInfo : RabbitSQLite.SQLObject
    {
        /// <summary>
        /// Picked image path handed to the head icon view.
        /// </summary>
        public string path;
        public Sprite sprite;
    }
}
