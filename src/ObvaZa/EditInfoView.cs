/*
 * Edits the signed-in user's profile: real name, sex, student or staff number, major and head
 * image. SetUserInfo fills the labels and copies the user into userInfo, a separate working copy.
 * Every edit handler changes only that copy and its label. The save button sends the copy to the
 * server. After a successful save, the changed fields are copied into the shared user, the user is
 * saved and the view goes back.
 */
using BralaDor;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Events;

namespace ObvaZa
{
    public class EditInfoView : ScrollView, IAutomationField
    {
        [ViewField]
        Text name;
        [ViewField]
        Text sex;
        [ViewField]
        Text major;
        [ViewField]
        Text sno;
        [ViewField]
        Button btn;
        [ViewField]
        Button Sex;
        [ViewField]
        Button SNO;
        [ViewField]
        Button Major;
        [ViewField]
        Button Name;
        [ViewField]
        Button Head;
        [ViewField]
        Image uico;

        /// <summary>
        /// Working copy that holds the edits until save. The shared user stays unchanged until the
        /// server accepts them.
        /// </summary>
        UserInfo userInfo;

        Sprite HeadIco;
        string HeadIcoPath;
        public EditInfoView(string name) : base(name)
        {
            TitleName = "编辑资料";
            DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            SetUserInfo();
            UnityUtility.SetClick(Sex, SexClick);
            UnityUtility.SetClick(Name, NameClick);
            UnityUtility.SetClick(SNO, SNOClick);
            UnityUtility.SetClick(Major, MajorClick);
            UnityUtility.SetClick(Head, OpenPhoto);
            UnityUtility.SetClick(btn, a =>
            {
                // When userInfo.Equals reports the copy equal to the current user, success is
                // shown without a request.
                if (userInfo.Equals(UserMger.Ins.User))
                {
                    ModalUtility.NormalModal("保存成功！");
                    return;
                }
                Controller.Call<Routes>().SetUserInfo(userInfo, data =>
                  {
                      if (data.Success())
                      {
                          // Fields are copied back only after the server accepts them, so a failed
                          // save leaves the shared user as it was.
                          UserMger.Ins.User.RealName = userInfo.RealName;
                          UserMger.Ins.User.Sex = userInfo.Sex;
                          UserMger.Ins.User.SNO = userInfo.SNO;
                          UserMger.Ins.User.MajorID = userInfo.MajorID;
                          // userInfo holds only the major ID, so the name is taken from the label
                          // set when the major was chosen.
                          UserMger.Ins.User.MajorName = major.text;
                          UserMger.Ins.User.Headpath = userInfo.Headpath;
                          UserMger.Ins.SaveUser();
                          ViewWrapper.Title.BackClick();
                      }
                      else
                      {
                          ModalUtility.NormalModal("保存失败！");
                      }
                  });
            });
        }
        void OpenPhoto(Button btn)
        {
            DevMger.ins.OpenPhoto((path) =>
            {
                if (string.IsNullOrEmpty(path) == false)
                {
                    HeadIcoInfo info = new HeadIcoInfo();
                    info.path = path;
                    var iview = Controller.Call<Page>().ToHeadIcoView(this, DataModel.CreateDatas(info));
                    iview.callBack += headPath =>
                    {
                        UnityEngine.Debug.LogError("callbackgetpath:" + headPath);
                        if (string.IsNullOrEmpty(headPath) == false)
                        {
                            // Only the working copy and the preview change here. The new head path
                            // reaches the user on save.
                            userInfo.Headpath = headPath;
                            UserMger.Ins.LoadUserHeadIco(userInfo, uico);
                        }
                    };
                }
            });
        }

        void SNOClick(Button btn)
        {
            ModalUtility.InputModal(UnityUtility.FindChild<Text>(btn, "Label").text, (value) =>
            {
                userInfo.SNO = value;
                // The button's third child is the text that shows the current value.
                btn.transform.GetChild(2).GetComponent<Text>().text = value;
            });
        }

        void MajorClick(Button btn)
        {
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
                    major.text = name;
                    // Only MajorID goes into the copy. The name is shown here and copied to the
                    // user after a successful save.
                    userInfo.MajorID = UnityUtility.ToInt(id);
                };

            });
        }

        void SexClick(Button btn)
        {
            List<string> lst = new List<string>();
            // The list order sets the numbers: 0 is 女 and 1 is 男.
            lst.Add("女");
            lst.Add("男");
            ModalUtility.SelectModal(UnityUtility.FindChild<Text>(btn, "Label").text, lst, (value) =>
            {
                // The chosen value is parsed to an int and used as the list index: "1" sets Sex to
                // 1 and the label to lst[1].
                userInfo.Sex = UnityUtility.ToInt(value);
                btn.transform.GetChild(2).GetComponent<Text>().text = lst[userInfo.Sex];
            });
        }
        void NameClick(Button btn)
        {
            ModalUtility.InputModal(UnityUtility.FindChild<Text>(btn, "Label").text, (value) =>
            {
                // Names that are not all Chinese or are longer than 10 characters are rejected,
                // and the previous name is kept.
                if (StringTool.StrNotAllChinese(value) || value.Length > 10)
                {
                    ModalUtility.Nonmodal("请输入10字内中文昵称！");
                    return;
                }
                userInfo.RealName = value;
                btn.transform.GetChild(2).GetComponent<Text>().text = value;
            });
        }

        void SetUserInfo()
        {
            // The number label reads 学号 for students and 工号 for anyone else.
            UnityUtility.FindChild<Text>(sno.transform.parent, "Label").text = UserMger.Ins.User.IdentityType == IdentityType.Student ? "学号" : "工号";
            UserMger.Ins.LoadUserHeadIco(UserMger.Ins.User, uico);
            name.text = UserMger.Ins.User.RealName;
            sex.text = UserMger.Ins.User.GetSex();
            major.text = UserMger.Ins.User.MajorName;
            sno.text = UserMger.Ins.User.SNO;
            // Copies the editable fields and the ID so the server knows which user to update.
            userInfo = new UserInfo();
            userInfo.ID = UserMger.Ins.User.ID;
            userInfo.RealName = UserMger.Ins.User.RealName;
            userInfo.Sex = UserMger.Ins.User.Sex;
            userInfo.SNO = UserMger.Ins.User.SNO;
            userInfo.MajorID = UserMger.Ins.User.MajorID;
            userInfo.Headpath = UserMger.Ins.User.Headpath;
        }
    }
}
