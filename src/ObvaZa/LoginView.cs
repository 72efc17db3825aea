/*
 * Login screen that offers account and password, QQ and WeChat sign-in, plus links to password
 * recovery and registration. Initialize wires up every button. For QQ and WeChat, the third-party
 * user ID is checked with HasIdentifier. A successful result leads to a prompt to complete a
 * profile using that login type, the ID as identifier and the MD5 of the ID as credential.
 * Otherwise the view goes back and logs in through UserMger with the same ID and MD5 pair.
 * Password login hashes the typed password with MD5 and waits on UserMger.onFinish for the
 * outcome.
 */
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class LoginView : ScrollView, IAutomationField
    {
        [ViewField]
        private Button qqlogin;
        [ViewField]
        private Button smslogin;
        [ViewField]
        private Button qqlogininfo;
        [ViewField]
        private Button moviebtn;
        [ViewField]
        private Button register;
        [ViewField]
        private Button login;
        [ViewField]
        private Button remenber;
        [ViewField]
        private Button wechatlogin;
        [ViewField]
        private InputField user;
        [ViewField]
        private InputField pass;
        private UnityAction<bool> loginFinish;

        public LoginView(string name) : base(name)
        {
            TitleName = "登录";
            NoTitle  = true;
        }
        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            // The remenber button opens the find-password view; it is not a remember-me toggle.
            remenber.onClick.AddListener(() => {
                Controller.Call<Page>().ToFindpasswordView(this,null);
            });
            qqlogin.onClick.AddListener(()=> {
                Controller.Call<MobShare>().QQLogin((QQAuthInfo info) =>
                {
                    Debug.Log(info.userID);
                    string uid = string.Empty;
                    uid = info.userID;
                    // An empty ID ends the flow with a modal before any server call is made.
                    if(string.IsNullOrEmpty(uid))
                    {
                        ModalUtility.NormalModal("QQ信息获取失败");
                        return;
                    }
                    Controller.Call<Routes>().HasIdentifier(uid,(data)=> {
                        alert.i(uid, "#00FF00");
                        // A successful HasIdentifier result is treated as an identifier that is
                        // not yet registered, so the user is offered profile completion. The
                        // decline callback does nothing.
                        if(data.Success())
                        {
                            //新用户，完善资料
                            ModalUtility.ImageModal("是否完善资料，继续完善资料后可查看内容", "快去完善资料", () => {
                                UserInfo info2 = new UserInfo();
                                info2.LoginType = LoginType.QQ;
                                info2.Identifier = uid;
                                // The credential is derived from the ID itself, so the Login call
                                // for a known identifier, MD5Encrypt32(uid), passes the same value
                                // that is given here.
                                info2.Credential = RegexUtility.MD5Encrypt32(uid);
                                Controller.Call<Page>().ToPerfectInformation(this, DataModel.CreateDatas(info2));
                            }, () =>
                            {
    
                            });
                        }
                        else
                        {//通过QQ登录
                            // For a known identifier the view goes back first, then logs in with
                            // the ID-derived credential.
                            ViewWrapper.Title.BackClick();
                            UserMger.Ins.Login(uid, RegexUtility.MD5Encrypt32(uid));
                        }
                    });
                });
            });
            register.onClick.AddListener(() => {
                Controller.Call<Page>().ToRegisterAccount(this,null);
            });
            /*登录*/
            login.SetClick(a =>
            {
                // Removing the previous handler before assigning a new one keeps only one
                // loginFinish subscribed, however often the button is pressed.
                UserMger.Ins.onFinish -= loginFinish;
                loginFinish = (state) =>
                {
                    if (state)
                    {//处理登录成功事件，不从模拟栈返回上一个视图，回退的为此视图
                        // After success the view goes back and subscribes a handler that destroys
                        // this view when onBacked fires.
                        ViewWrapper.Title.BackClick();
                        onBacked += (ShareView view) =>
                         {
                             Destroy();
                         };
                    }
                    else
                    {//处理登录失败事件
                        
					}
                    // Runs on both outcomes, so the button is usable again after a failed attempt.
                    login.interactable = true;
                };
                UserMger.Ins.onFinish += loginFinish;
                // Only the MD5 of the typed password is passed to Login, never the plain text.
                UserMger.Ins.Login(user.text,RegexUtility.MD5Encrypt32(pass.text));
            });
            /*微信登录*/
            wechatlogin.SetClick((Button a) =>
            {
                // Same flow as QQ login, but new users get LoginType.WeChat.
                Controller.Call<MobShare>().WeChatLogin((WeChatAuthInfo info) =>
                {
                    Debug.Log(info.userID);
                    string uid = string.Empty;
                    uid = info.userID;
                    if (string.IsNullOrEmpty(uid))
                    {
                        ModalUtility.NormalModal("WeChat信息获取失败");
                        return;
                    }
                    Controller.Call<Routes>().HasIdentifier(uid, (data) => {
                        alert.i(uid, "#00FF00");
                        if (data.Success())
                        {
                            //新用户，完善资料
                            ModalUtility.ImageModal("是否完善资料，继续完善资料后可查看内容", "快去完善资料", () => {
                                UserInfo info2 = new UserInfo();
                                info2.LoginType = LoginType.WeChat;
                                info2.Identifier = uid;
                                info2.Credential = RegexUtility.MD5Encrypt32(uid);
                                Controller.Call<Page>().ToPerfectInformation(this, DataModel.CreateDatas(info2));
                            }, () =>
                            {

                            });
                        }
                        else
                        {//通过微信登录
                            ViewWrapper.Title.BackClick();
                            UserMger.Ins.Login(uid, RegexUtility.MD5Encrypt32(uid));
                        }
                    });
                });
            });
		}
    }
}
