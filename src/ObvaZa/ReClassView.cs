/*
 * Edits an existing class record taken from the view's data. The form is filled from that record,
 * and the user changes college, class name, description, grade, major and head image. The create
 * button sends the updated record to the server. Grades load asynchronously, are sorted by name
 * and fill the dropdown alongside a parallel list of grade IDs. Only then is the form populated,
 * so the record's grade can be matched to a dropdown index. The major is picked on a search page,
 * and the head image is picked from the device and passed through another view before it is
 * applied.
 */
using BralaDor;
using RabbitSQLite;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class ReClassView : ShareView, IAutomationField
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

        ClassInfo classInfo;

        public ReClassView(string name) : base(name)
        {
            this.TitleName = "修改班级";
            this.DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            this.gradeIds = new List<int>();
            this.classInfo = this.data.GetData<ClassInfo>();
            // Builds a SearchData map of major ID (as a string) to name and opens a search page.
            // The chosen ID is parsed back with ToInt into MajorID, and its name replaces the
            // button's placeholder.
            this.major.onClick.AddListener(() =>
            {
                Controller.Call<Routes>().GetMajor((datas) =>
                {
                    SearchData d = new SearchData();
                    LayerInfo layer = new LayerInfo();

                    layer.Name = "选择专业";
                    foreach (var item in datas)
                    {
                        d.NormalData.Add(item.ID.ToString(), item.Name);
                    }

                    SearchSelect s = Controller.Call<Page>().ToSearchSelect(this, DataModel.CreateDatas(layer, d));
                    s.callBack += (id, name) =>
                    {
                        this.major.FindChild<Text>().text = name;
                        this.major.FindChild<Text>("Placeholder").gameObject.SetActive(false);
                        this.classInfo.MajorID = id.ToInt();
                    };
                });
            });

            Controller.Call<Routes>().GetGrade((datas) =>
            {
                // gradeIds is built from the same sorted array as the dropdown options, so option
                // i maps to gradeIds[i]. InitData runs only after both are filled.
                datas = datas.OrderBy(x => x.Name).ToArray();
                List<string> names = datas.Select(info => info.Name).ToList();
                this.grade.AddOptions(names);
                this.gradeIds = datas.Select(info => info.ID).ToList();
                this.InitData();
            });
            
            this.create.onClick.AddListener(() =>
            {
                // The button stays disabled until the request fails or validation fails, which
                // keeps repeated taps from sending duplicate updates.
                this.create.interactable = false;
                if (this.CollectionData())
                {
                    Controller.Call<Routes>().ReClassInfo(this.classInfo, (ResultData data) =>
                    {
                        if (data.Success())
                        {
                            ViewWrapper.Title.BackClick();
                        }
                        else
                        {
                            ModalUtility.NormalModal("修改班级失败，请重试！");
                            this.create.interactable = true;
                        }
                    });
                }
                else
                {
                    ModalUtility.NormalModal("请填写完整的信息！");
                    this.create.interactable = true;
                }
            });
            HeadButton.SetClick(OpenPhoto);
        }

        private void InitData()
        {
            this.college.text = classInfo.College;
            this.classname.text = classInfo.ClassName;
            this.classinfo.text = classInfo.Info;
            // FindIndex turns the stored GradeID into a dropdown position and returns -1 when that
            // ID is not among the loaded grades.
            this.grade.value = this.gradeIds.FindIndex(x => x == this.classInfo.GradeID);
            Controller.Call<Routes>().GetMajor(datas =>
            {
                // The majors are fetched again to turn the stored MajorID into a display name;
                // when no major matches, the placeholder stays visible.
                var major = datas.Where(x => x.ID == this.classInfo.MajorID);
                if (major.Count() > 0)
                {
                    this.major.FindChild<Text>().text = major.First().Name;
                    this.major.FindChild<Text>("Placeholder").gameObject.SetActive(false);
                }

            });
        }

        List<int> gradeIds;

        /// <summary>
        /// Copies the form into classInfo before validating, so the record changes even when this
        /// returns false. The grade ID is read from gradeIds at the dropdown index, which requires
        /// the grade list to be loaded. College and class name must be non-empty and MajorID
        /// non-zero; grade and description are not checked.
        /// </summary>
        bool CollectionData()
        {
            classInfo.TeaID = UserMger.Ins.User.ID;
            classInfo.College = college.text;
            classInfo.ClassName = classname.text;
            classInfo.GradeID = gradeIds[grade.value];
            classInfo.ClassContent = classinfo.text;
            classInfo.Sid = UserMger.Ins.User.Sid;
            if (string.IsNullOrEmpty(classInfo.College) || string.IsNullOrEmpty(classInfo.ClassName) || classInfo.MajorID == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// An empty picked path, or an empty head path returned by the next view, leaves the record
        /// unchanged. Otherwise Headpath is updated and the button image reloaded.
        /// </summary>
        void OpenPhoto(Button btn)
        {
            DevMger.ins.OpenPhoto(path =>
            {
                if (!string.IsNullOrEmpty(path))
                {
                    HeadIcoInfo pathInfo = new HeadIcoInfo();
                    pathInfo.path = path;
                    HeadIcoView view = Controller.Call<Page>().ToHeadIcoView(this, DataModel.CreateDatas(pathInfo, classInfo));
                    view.callBack += headPath =>
                    {
                        if (!string.IsNullOrEmpty(headPath))
                        {
                            classInfo.Headpath = headPath;
                            UserMger.Ins.LoadClassHeadIco(classInfo, this.HeadButton.GetComponent<Image>());
                        }
                    };
                }
            });
        }

        protected override void OnShowed()
        {
            base.OnShowed();
            // Every "upload/" substring is removed from Headpath before the image is requested.
            Controller.Call<PublicController>().GetUploadImage(classInfo.Headpath.Replace("upload/",string.Empty), HeadButton.image);
        }
    }
}
