/*
 * Shows the account-binding screen with a Phone, a QQ and a WeChat row, each holding a button.
 * Initialize first looks up each row's button. It then asks the server which identities are
 * already bound and disables those buttons, moves the row of the current login type to the top,
 * and wires the buttons last. The Phone button opens a separate binding view. The QQ and WeChat
 * buttons run a third-party login, build a UserInfo from the returned user ID and send it to
 * UserBind, then report the result in a modal.
 */
using EasyAR;
using Newtonsoft.Json;
using BralaDor;
using RabbitSQLite;
using RabbitSQLite.Rabbit;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class BindingView : ScrollView, IAutomationField
    {
        public BindingView(string name):base(name)
        {
            this.TitleName = "绑定";
            this.DontCache = true;
        }

        [ViewField]
        RectTransform Phone;
        [ViewField]
        RectTransform QQ;
        [ViewField]
        RectTransform WeChat;

        Button phoneButton;
        Button qqButton;
        Button weChatButton;
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            phoneButton = Phone.FindChild<Button>();
            qqButton = QQ.FindChild<Button>();
            weChatButton = WeChat.FindChild<Button>();

            alert.i(UserMger.Ins.User.Name+"用户登录方式"+UserMger.Ins.User.LoginType,"#00FF00");

            // BindOrChange returns before the server answers, so row texts and button states
            // change later in its callback and the reordering below does not wait for them.
            BindOrChange();

            // Only the row matching the current login type moves to first place among its
            // siblings; any other login type keeps the laid-out order.
            switch (UserMger.Ins.User.LoginType)
            {
                case LoginType.Phone:
                    Phone.SetAsFirstSibling();
                    break;
                case LoginType.QQ:
                    QQ.SetAsFirstSibling();
                    break;
                case LoginType.WeChat:
                    WeChat.SetAsFirstSibling();
                    break;
            }
            ButtonsClick();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        /// <summary>
        /// Asks the server which identities are bound to the current user and updates the rows from
        /// the reply. Each bound row gets the bound text and a disabled button, and its id goes
        /// into lst. Every row whose id is absent gets its button enabled again. Example: a reply
        /// with identity types 3 and 5 disables Phone and WeChat and enables QQ. Other identity
        /// types are ignored.
        /// </summary>
        void BindOrChange()
        {
            List<int> lst = new List<int>();
            Controller.Call<Routes>().GetLoginInfo(UserMger.Ins.User.ID,infos =>
            {
                foreach (var it in infos)
                {
                    switch (it.identity_type)
                    {
                        case 3:
                            Phone.FindChild<Text>("Contant").text = "已绑定";
                            Phone.FindChild<Button>("Button").interactable = false;
                            lst.Add(3);
                            break;

                        case 4:
                            QQ.FindChild<Text>("Contant").text = "已绑定";
                            QQ.FindChild<Button>("Button").interactable = false;
                            lst.Add(4);
                            break;

                        case 5:
                            WeChat.FindChild<Text>("Contant").text = "已绑定";
                            WeChat.FindChild<Button>("Button").interactable = false;
                            lst.Add(5);
                            break;
                        default:
                            break;
                    }
                }
                foreach (int i in lst)
                {
                    Debug.LogError(i);
                }
                
                if (!lst.Contains(3))
                {
                    Phone.FindChild<Button>("Button").interactable = true;
                }

                if (!lst.Contains(4))
                {
                    QQ.FindChild<Button>("Button").interactable = true;
                }

                if (!lst.Contains(5))
                {
                    WeChat.FindChild<Button>("Button").interactable = true;
                }
            });
        }
        /// <summary>
        /// Adds one click listener per button; it is called once, from Initialize.
        /// </summary>
        void ButtonsClick()
        {
            phoneButton.onClick.AddListener(() => {
                Controller.Call<Page>().ToBindingPhoneView(this, new DataModel());
            });
            qqButton.onClick.AddListener(() =>
            {
                // The userID returned by the login serves as the identifier and, hashed with
                // MD5Encrypt32, as the credential.
                Controller.Call<MobShare>().QQLogin(info => {
                    var token = string.Empty;
                    token = info.userID;

                    // A null or empty userID stops here, so no bind request is sent.
                    if (string.IsNullOrEmpty(token))
                    {
                        ModalUtility.NormalModal("QQ信息获取失败");
                        return;
                    }
                    // Keeps the user's existing ID and IdentityType and only adds the new login
                    // type with its identifier and credential.
                    UserInfo userinfo = new UserInfo()
                    {
                        ID = UserMger.Ins.User.ID,
                        LoginType = LoginType.QQ,
                        IdentityType = UserMger.Ins.User.IdentityType,
                        Identifier = token,
                        Credential = token.MD5Encrypt32(),
                    };


                    Controller.Call<Routes>().UserBind(userinfo, rd=>
                    {
                        // Both modal callbacks go back through the title bar, so the screen closes
                        // however the modal is dismissed.
                        if (rd.Success())
                        {
                            ModalUtility.ImageModal("绑定QQ信息成功", null, ()=> {
                                ViewWrapper.Title.BackClick();
                            } , () => {
                                ViewWrapper.Title.BackClick();
                            });
                        }
                        else
                        {
                            // Error "5" shows an extra already-registered message before the
                            // general failure message.
                            if(rd.error=="5")
                            {
                                ModalUtility.NormalModal("绑定失败,帐号已注册无法绑定！");
                            }
                            ModalUtility.NormalModal("绑定失败");
                        }
                    });
                });
            });

            weChatButton.onClick.AddListener(() =>
            {
                // Same flow as the QQ button, except that on success only a modal is shown and the
                // screen stays open.
                Controller.Call<MobShare>().WeChatLogin(info => {

                    Debug.Log(info.ToJson());
                    var token = string.Empty;
                    token = info.userID;

                    if (string.IsNullOrEmpty(token))
                    {
                        ModalUtility.NormalModal("WeChat信息获取失败");
                        return;
                    }
                    UserInfo userinfo = new UserInfo()
                    {
                        ID = UserMger.Ins.User.ID,
                        LoginType = LoginType.WeChat,
                        IdentityType = UserMger.Ins.User.IdentityType,
                        Identifier = token,
                        Credential = token.MD5Encrypt32(),
                    };

                    Controller.Call<Routes>().UserBind(userinfo, result => {
                        if (result.Success())
                        {
                            ModalUtility.NormalModal("微信绑定成功！");
                        }
                        else
                        {
                            if (result.error == "5")
                            {
                                ModalUtility.NormalModal("绑定失败,帐号已注册无法绑定！");
                            }
                            ModalUtility.NormalModal("微信绑定失败！");
                        }
                    });
                });
            });
        }
    }
}
