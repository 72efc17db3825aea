/*
 * Drives the account page: a header with avatar, name and school, rows of links and shortcut
 * buttons that open other pages through Controller.Call<Page>(), a logout row, and a cache size
 * readout with a clear action. Initialize wires every click handler and ends with SetTitle, which
 * builds the message button that SetSelfMSG later needs. Each OnEnable, and FlushData, which only
 * forwards to it, refreshes the unread dot, the logged-in or guest layout and the cache size. The
 * page therefore catches up after a login, logout or cache clear that happened while it was
 * hidden.
 */
using System;
using System.IO;
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ObvaZa
{
    public class MinePanel : MainPanel, IAutomationField
    {
        [ViewField] Text User;
        [ViewField] Text cacheSize;
        [ViewField] Button Name;
        [ViewField] Button Ico;
        [ViewField] Button NoteBtn;
        [ViewField] Button WrongBtn;
        [ViewField] Button RechargeButton;
        [ViewField] RectTransform table;
        /// <summary>
        /// div3 and div4 children are dispatched by their sibling index, div5 holds the logout
        /// button, and FlushPanel toggles div1, div3 and div5 together.
        /// </summary>
        [ViewField] RectTransform div1;
        [ViewField] RectTransform div2;
        [ViewField] RectTransform div3;
        [ViewField] RectTransform div4;
        [ViewField] RectTransform div5;
        [ViewField] RabbitScrollRect ViewPanel;

        Table m_table;
        protected View parentView;
        /// <summary>
        /// Not a view field: SetTitle creates it, so it stays null until Initialize has reached
        /// SetTitle, which SetSelfMSG checks for.
        /// </summary>
        Button MsgBtn;
        public MinePanel(View parentView, DataModel data)
        {
            this.parentView = parentView;
            this.data = data;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            // The real avatar is loaded here only when a session already exists; for guests
            // ChangeNameState later sets the default icon.
            if (UserMger.Ins.isLogin)
            {
                UserMger.Ins.LoadUserHeadIco(UserMger.Ins.User, Ico.image);
            }
            ViewPanel.CanTopClamped = true;
            //课程学习
            foreach (Transform div in div3)
            {
                // The row's position inside div3 picks its action, so reordering the children in
                // the layout changes what each row opens.
                UnityUtility.SetClick(div.GetComponent<Button>(), (btn) =>
                {
                    int index = btn.transform.GetSiblingIndex();
                    Div3Event(index);
                });
            }

            //通用设置
            foreach (Transform div in div4)
            {
                // Same sibling-index dispatch as div3, handled by Div4Event.
                UnityUtility.SetClick(div.GetComponent<Button>(), (btn) =>
                {
                    int index = btn.transform.GetSiblingIndex();
                    Div4Event(index);
                });
            }

            //退出登录按钮
            UnityUtility.SetClick(UnityUtility.FindFree<Button>(div5, string.Empty), (a) =>
            {
                // The handler is attached before Logout runs, so once the logout completes it
                // shows the notice and rebuilds the layout from the current isLogin.
                UserMger.Ins.onLogout += () => {
                    ModalUtility.NormalModal("已退出当前账号.");
                    FlushPanel(UserMger.Ins.isLogin);
                };
                UserMger.Ins.Logout(true);
            });

            // The name line doubles as the login link; it only receives taps while ChangeNameState
            // leaves its Text as a raycast target, which is the guest case.
            Name.onClick.AddListener(() =>
            {
                Controller.Call<Page>().ToLoginView(parentView);
            });

            // One avatar button serves both states: it opens the profile when logged in and the
            // login page otherwise.
            Ico.onClick.AddListener(() =>
            {
                if (UserMger.Ins.isLogin)
                {
                    Controller.Call<Page>().ToPersonalData(parentView);
                }
                else
                {
                    Controller.Call<Page>().ToLoginView(parentView);
                }
            });

            UnityUtility.SetClick(NoteBtn, (a) =>
            {
                Controller.Call<Page>().ToNotebookView(parentView);
            });

            UnityUtility.SetClick(WrongBtn, (a) =>
            {
                Controller.Call<Page>().ToWrongbookView(parentView);
            });

            UnityUtility.SetClick(RechargeButton, (a) =>
            {
                Controller.Call<Page>().ToPayView(parentView);
            });

            // This must run during Initialize because it creates MsgBtn, which SetSelfMSG uses for
            // the unread dot on every OnEnable.
            SetTitle();
        }

        public override void FlushData()
        {
            OnEnable();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // For guests, or before MsgBtn exists, SetSelfMSG does nothing, and the dot is left as
            // it was.
            SetSelfMSG();

            FlushPanel(UserMger.Ins.isLogin);
            FlushCacheSize();
        }

        public override void SetSelfMSG()
        {
            if (UserMger.Ins.isLogin)
            {
                // The MSG child of the button is shown only when a stored message exists for
                // PanelType.Mine.
                bool isHave = UserSqlDataMger.Instance.FindMsg<MessageInfo>(PanelType.Mine);
                if (MsgBtn != null)
                {
                    MsgBtn.transform.FindChild<Image>("MSG").gameObject.SetActive(isHave);
                }
            }

        }

        /// <summary>
        /// div2 and div4 are not touched, so the general settings rows, including clear cache, stay
        /// visible for guests.
        /// </summary>
        void FlushPanel(bool state)
        {
            ChangeNameState(state);
            div1.gameObject.SetActive(state);
            div3.gameObject.SetActive(state);
            div5.gameObject.SetActive(state);
        }

        void ChangeNameState(bool state)
        {
            if (state)
            {
                UserMger.Ins.LoadUserHeadIco(UserMger.Ins.User, Ico.image);
                // Renders as "RealName  [job]", with two spaces before the bracket.
                Name.GetComponent<Text>().text = string.Format("{0}  [{1}]", UserMger.Ins.User.RealName, UserMger.Ins.User.GetJob());
                // Raycasts are turned off on the logged-in name so that it no longer opens the
                // login page; the else branch turns them back on.
                Name.GetComponent<Text>().raycastTarget = false;
                User.text = UserMger.Ins.User.SchoolName;
            }
            else
            {
                Ico.image.sprite = UserMger.Ins.GetIco();
                Name.GetComponent<Text>().text = "请登录";
                Name.GetComponent<Text>().raycastTarget = true;
                User.text = string.Empty;
            }
        }

        /// <summary>
        /// Index 0 and index 2 do nothing, and any index above 4 is ignored. Index 3 navigates from
        /// ViewWrapper.curView instead of parentView.
        /// </summary>
        void Div3Event(int index)
        {
            switch (index)
            {
                case 0:
                    break;
                case 1:
                    Controller.Call<Page>().ToLearnRemenber(parentView);
                    break;
                case 2:
                    break;
                case 3:
                    Controller.Call<Page>().ToOwnedLoreView(ViewWrapper.curView);
                    break;
                case 4:
                    Controller.Call<Page>().ToBindingView(parentView);
                    break;
            }
        }

        /// <summary>
        /// Row 0 asks for confirmation and clears the cache, rows 1 to 4 open pages, and any other
        /// index is ignored.
        /// </summary>
        void Div4Event(int index)
        {
            switch (index)
            {
                case 0:
                    ClearCache();
                    break;
                case 1:
                    Controller.Call<Page>().ToFeedbackView(parentView);
                    break;
                case 2:
                    Controller.Call<Page>().ToHelpService(parentView);
                    break;
                case 3:
                    Controller.Call<Page>().ToAboutUs(parentView);
                    break;
                case 4:
                    Controller.Call<Page>().ToSystemView(parentView);
                    break;
            }
        }

        protected override void InitializeData()
        {
            base.InitializeData();
        }

        public override void SetTitle()
        {
            base.SetTitle();
            // Hides the back button and places the message button prefab in the right-hand title
            // slot; tapping it opens the message view.
            ViewWrapper.Title.BackState(false);
            GameObject btn = ViewWrapper.Title.SetCustom(TitleCustom.Right, "ViewItem/NormalItem/MsgBtn");
            MsgBtn = btn.GetComponent<Button>();
            MsgBtn.onClick.AddListener(() =>
            {
                Controller.Call<Page>().ToMessageView(parentView);
            });
        }

        void FlushCacheSize()
        {
            // Only the Source folder under persistentDataPath is measured, and CacheData is not
            // counted. If that folder is missing, the label keeps its previous text.
            if (Directory.Exists(Application.persistentDataPath + "/" + Config.config.Source))
            {
                long dirSize = RabbitUtility.GetDirectoryLength(Application.persistentDataPath + "/" + Config.config.Source);
                string size = RabbitUtility.GetFileSize(dirSize);
                cacheSize.text = size;
            }
        }
        void ClearCache()
        {
            // Nothing changes unless the user confirms, and the empty cancel callback only closes
            // the modal. Both folders are deleted recursively and then recreated empty so that
            // later writes find them, and the size label is refreshed afterwards.
            ModalUtility.ImageModal("是否清除缓存，清除缓存后预存的资源都会被清空，会解决一些资源显示错误问题。", null, () =>
            {
                if (Directory.Exists(Application.persistentDataPath + "/" + Config.config.Source))
                {
                    Directory.Delete(Application.persistentDataPath + "/" + Config.config.Source, true);
                }
                Directory.CreateDirectory(Application.persistentDataPath + "/" + Config.config.Source);
                if (Directory.Exists(Application.persistentDataPath + "/CacheData"))
                {
                    Directory.Delete(Application.persistentDataPath + "/CacheData", true);
                }
                Directory.CreateDirectory(Application.persistentDataPath + "/CacheData");
                FlushCacheSize();
            }, () => { });
        }
    }
}
