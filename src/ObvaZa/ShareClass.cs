/*
 * Shows a class's name and join code, plus a QR code that encodes a join address built from the
 * configured server URL and that code. For teachers, the submit button opens a share modal
 * carrying the same address and an invitation text. It also asks the server for the teacher's
 * class layers and shows the alert object when the matching class has no member list.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class ShareClass : ShareView, IAutomationField
    {
        #region ViewField
        [ViewField]
        Button submit;
        [ViewField]
        RawImage QRImage;
        [ViewField]
        Text ClassName;
        [ViewField]
        Text ClassCode;
        [ViewField]
        GameObject Alerts;
        #endregion

        public ShareClass(string name) : base(name)
        {
            DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            ClassInfo info = data.GetData<ClassInfo>();
            TitleName = info.ClassName;
            ClassName.text = string.Format("班级名称：{0}", info.ClassName);
            // Sid is zero-padded to four digits and Cid is appended; for example, Sid 7 and Cid 12
            // give "000712".
            string code = info.Sid.ToString().PadLeft(4, '0') +info.Cid;
            ClassCode.text = string.Format("班级编码：{0}", code);
            string url = Config.config.ServerUrl + "platform/joinclass/" + code;
            QRImage.texture = QRCodeUtility.Encode(url);
            submit.onClick.AddListener(delegate ()
            {
                // Users who are not teachers can click the button, but nothing happens.
                if (UserMger.Ins.User.IdentityType == IdentityType.Teacher)
                {
                    ShareData share = new ShareData();
                    share.url = url;
                    share.shareType = ShareType.Class;
                    share.title = "加入班级";
                    share.content = string.Format("【行走课堂】{0}院校{1}老师邀请您加入{2}班级；跟随老师一起进入建筑数字化学习；",
                        UserMger.Ins.User.SchoolName, UserMger.Ins.User.RealName, info.ClassName);
                    ShareModal modal = new ShareModal(DataModel.CreateDatas(share));
                    modal.Created(ViewWrapper.RabbitUI, modal.Show);
                }
            });
            Controller.Call<Routes>().GetClassUserInfoByTeacher(UserMger.Ins.User.ID, delegate (Layer layer)
            {
                foreach (Layer lay in layer.lst)
                {
                    // Every layer entry whose id equals Cid sets the alert. When none matches, the
                    // alert keeps whatever state it already had.
                    if (lay.id == info.Cid)
                    {
                        Alerts.SetActive(lay.lst == null);
                    }
                }
            });
        }
    }
}
