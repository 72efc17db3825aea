/*
 * Builds an about page that shows app and version details and wires its Version, Instrution,
 * GiveStar and Share buttons. On initialization it reads a locally stored version record and
 * requests the server's version info. With no stored record, the fetched info is displayed, added
 * to the view data and saved. With a stored record, the stored one goes into the data and its
 * VersionCode is compared with the fetched one to choose between an update prompt and a no-update
 * message on the Version button.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;

namespace ObvaZa
{
    /// <summary>
    /// 关于我们
    /// </summary>
    public class AboutUs : ScrollView, IAutomationField
    {

        [ViewField]
        private Button AuthorizedItem;
        [ViewField]
        private Button RePassWordItem;
        [ViewField]
        private RectTransform DIV;
        [ViewField]
        private RectTransform DIV1;
        [ViewField]
        private Button Version;
        [ViewField]
        private Button Instrution;
        [ViewField]
        private Button GiveStar;
        [ViewField]
        private Button Share;
        public AboutUs(string name) : base(name)
        {
            DontCache = true;
            TitleName = "关于我们";
        }
        /// <summary>
        /// Holds the server version info, assigned only inside the no-stored-record callback.
        /// </summary>
        VersionInfo v;
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            VersionInfo localVersion = VersionInfo.LoadVersionCode();
            Button b = UnityUtility.FindChild<Button>(DIV, "Item");

            // A null result means nothing has been saved yet, so the server result becomes both
            // the displayed version and the saved one.
            if (VersionInfo.LoadVersionCode() == null)
            {
                Controller.Call<Routes>().GetVersionInfo((info) =>
                    {
                        v = info;
                        data.AddData(v);
                        SetText(v.ApkName, v.VersionName);
                        SetItemClick("最新版本无需更新", null, null);
                        SetItem1Click();
                        v.SaveVersionCode();
                    });
            }
            else
            {
                data.AddData(localVersion);
                SetItem1Click();
                Controller.Call<Routes>().GetVersionInfo((info) =>
                {
                    Debug.LogError(localVersion.VersionName + localVersion.ApkName);
                    // Example: stored VersionCode 3 and server 4 gives 3 < 4, so the label shows
                    // the stored ApkName with the server VersionName, and the modal's confirm
                    // action calls UpdateVersion; equal or higher stored codes take the no-update
                    // branch.
                    if (localVersion.VersionCode < info.VersionCode)
                    {                        
                        SetText(localVersion.ApkName, info.VersionName);
                        SetItemText(string.Format("有新版本"));
                        SetItemClick(string.Format("版本已经更新到{0}版本，请到应用商店更新", info.VersionName), Controller.Call<PublicController>().UpdateVersion, null);
                    }
                    else
                    {
                        SetText(localVersion.ApkName, localVersion.VersionName);
                        SetItemClick("最新版本无需更新", null, null);
                    }                   
                });
            }
            Clicks();
        }
        private void Clicks()
        {
            GiveStar.onClick.AddListener(() => {
                ModalUtility.NormalModal("敬请期待");
            });
            Share.onClick.AddListener(() =>
            {
                // The share link appends a fixed path to the configured server URL; the modal is
                // built under the RabbitUI root with Show as its creation callback, so it appears
                // once created.
                string url = Config.config.ServerUrl + "platform/walkclass";
                ShareData a = new ShareData();
                a.url = url;
                a.shareType = ShareType.Lore;
                a.title = "分享应用";
                a.content = "行走的课堂，是一种学习方式,通过采用移动互联网技术和虚拟仿真技术，以知识库为核心，以任务驱动为学习组织形式；针对每个知识点，通过文字精讲，并陪以4D微课、动画、3D模型、试题等不同的建筑数字资源。按照不同的课程体系和建筑大类存储在知识库中，满足教师学生自由学习；同时采用数字教材形式，将知识点与实际教学相结合； 使学生专业课程学习更专业、更容易；同时我们设计了多种任务类型，学生能够使用手机扫描实体模型上的二维码，进行虚实结合地情景沉浸式体验学习与考核；也可以扫描指定教材上的二维码或者直接选择课程内容，实现随时随地，移动学习等等，最终使学生学习更高效、使老师和学生之间的教学互动更便捷。";
                ShareModal m = new ShareModal(DataModel.CreateDatas(a));
                m.Created(ViewWrapper.RabbitUI, m.Show);
            });
        }
        /// <summary>
        /// Name and version are joined with no separator, so "App" and "1.2" display as "App1.2".
        /// </summary>
        void SetText(string ApkName,string VersionName)
        {
            BralaDor.UnityUtility.FindChild<Text>(DIV1, "Text").text = ApkName + VersionName;
        }
        /// <summary>
        /// Each call adds another listener rather than replacing one; in every branch above it is
        /// called once per initialization, and null sure or cancel actions are passed to the modal
        /// unchanged.
        /// </summary>
        void SetItemClick(string str, UnityEngine.Events.UnityAction sure, UnityEngine.Events.UnityAction cancel)
        {
            Version.onClick.AddListener(() =>
            {
                ModalUtility.ImageModal(str, null, sure, cancel);
            });
        }
        void SetItemText(string str)
        {
            UnityUtility.FindChild<Text>(Version, "").text = str;
        }
        void SetItem1Click()
        {
            // Passes this view and its data, which by then holds the version info added during
            // initialization, to the instruction page.
            Instrution.onClick.AddListener(() =>
            {
                Controller.Call<Page>().ToVersionInstructionView(this,data);
            });
        }
    }

}
