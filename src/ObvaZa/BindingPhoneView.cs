/*
 * Binds a phone number to the current user's account in two steps. Check sends a code to the
 * entered number and starts a 60-second lockout. Submit verifies the code on the server, then
 * sends a phone-type UserInfo for the current user to UserBind. A LoginInfo found in data decides
 * the credential and where the user goes after success: back, or on to the password setup page.
 * Submit is enabled only while both the number and the code are non-empty.
 */
using BralaDor;
using RabbitSQLite;
using System.Timers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace ObvaZa {
    public class BindingPhoneView : ScrollView, IAutomationField {

        [ViewField]
        private InputField PhoneNum;

        [ViewField]
        private InputField IDCode;

        [ViewField]
        private InputField PassWord;

        [ViewField]
        private Button Submit;

        [ViewField]
        private Button Check;

        /// <summary>
        /// True when the phone field is empty, so SetSumbmit enables Submit only when this and
        /// IDCodeState are both false.
        /// </summary>
        private bool phoneNumState;

        private bool IDCodeState;

        private bool pwdState;

        /// <summary>
        /// Seconds left in the resend lockout; it drops by one per tick and is reset to 60 when it
        /// reaches zero.
        /// </summary>
        private int time = 60; //为了发送验证码60秒倒数

        public BindingPhoneView(string name) : base(name) {
            TitleName = "绑定手机号";
            IsGroup = ViewGroup.Remenber;
            DontCache = true;
        }

        protected override void Initialize(GameObject go) {
            base.Initialize(go);
            phoneNumState = string.IsNullOrEmpty(PhoneNum.text);
            IDCodeState = string.IsNullOrEmpty(IDCode.text);
            pwdState = RegexUtility.IsPassWord(PassWord.text);

            SetSumbmit();
            // Check starts disabled and turns on only when the number matches
            // RegexUtility.IsPhoneNumber.
            Check.interactable = false;

            LoginInfo li = this.data.GetData<LoginInfo>();

            PhoneNum.onValueChanged.AddListener((value) => {
                if (RegexUtility.IsPhoneNumber(value)) {
                    Check.interactable = true;
                }
                else {
                    Check.interactable = false;
                }

                phoneNumState = string.IsNullOrEmpty(value);
                SetSumbmit();
            });

            IDCode.onValueChanged.AddListener((value) => {
                IDCodeState = string.IsNullOrEmpty(value);
                SetSumbmit();
            });

            Submit.onClick.AddListener(() => {
                // Disabled during the request so one press sends one check; both failure paths
                // turn it back on, and so does a successful bind.
                Submit.interactable = false;
                Controller.Call<Routes>().CheckCode(PhoneNum.text, IDCode.text, (ResultData result) => {
                    if (!result.Success()) {
                        ModalUtility.NormalModal("验证码错误");
                        Submit.interactable = true;
                        return;
                    }

                    // Keeps the user's ID and identity type, and switches the login to the phone
                    // number as identifier.
                    UserInfo newInfo = new UserInfo();
                    newInfo.ID = UserMger.Ins.User.ID;
                    newInfo.LoginType = LoginType.Phone;
                    newInfo.IdentityType = UserMger.Ins.User.IdentityType;
                    newInfo.Identifier = PhoneNum.text;
                    // If a LoginInfo is present, its credential is reused. Otherwise a random
                    // string becomes the default password, and the user is offered a page
                    // to set a real one.
                    if (li != null) {
                        newInfo.Credential = this.data.GetData<LoginInfo>().credential;
                    }
                    else {
                        newInfo.Credential = System.Guid.NewGuid().ToString("N");   //手机默认密码
                    }

                    Controller.Call<Routes>().UserBind(newInfo, rd => {
                        if (rd.Success()) {
                            Submit.interactable = true;
                            // With a LoginInfo, both choices return to the previous page. Without
                            // one, confirming leads to setting a password for the new binding, and
                            // cancelling returns.
                            if (li != null) {
                                ModalUtility.ImageModal("绑定成功", null, () => {
                                    ViewWrapper.Title.BackClick();
                                }, () => {
                                    ViewWrapper.Title.BackClick();
                                });
                            }
                            else {
                                ModalUtility.ImageModal("绑定成功请点击确定初始化手机号登录密码，如果取消之后可使用验证码找回方式设置密码", null, () => {
                                    Controller.Call<Page>().ToSetpasswordView(this, DataModel.CreateDatas(newInfo));
                                }, () => {
                                    ViewWrapper.Title.BackClick();
                                });
                            }
                        }
                        else {
                            // Any unsuccessful bind result is reported as the number already being
                            // bound.
                            ModalUtility.NormalModal("绑定失败,当前手机号已绑定");
                            Submit.interactable = true;
                            return;
                        }
                    });
                }, null);
            });

            PassWord.onValueChanged.AddListener((value) => {
                pwdState = RegexUtility.IsPassWord(PassWord.text);
            });

            Check.onClick.AddListener(() => {
                // The number field and Check are locked while the code is sent, so the number
                // cannot change under a pending code.
                PhoneNum.interactable = false;
                Check.interactable = false;
                Controller.Call<Routes>().FindPasswordBack(PhoneNum.text, (SMessageInfo data) => {
                    if (data.Successed()) {
                        Check.FindChild<Text>().text = string.Format("{0}s后重试", time);
                        // Ticks each second. With time at 60 the label reads 60s, then 59s and so
                        // on; at 0 the timer stops, the controls unlock, the label resets and time
                        // returns to 60 for the next send.
                        RabbitUtility.LoopTimer(1, (Timer timer) => {
                            time--;
                            Check.FindChild<Text>().text = string.Format("{0}s后重试", time);
                            if (time <= 0) {
                                timer.Enabled = false;
                                Check.interactable = true;
                                PhoneNum.interactable = true;
                                Check.FindChild<Text>().text = "获取验证码";
                                time = 60;
                            }
                        });
                    }
                    else {
                        Check.interactable = true;
                        PhoneNum.interactable = true;
                        ModalUtility.NormalModal("验证码发送失败，请重新尝试");
                    }
                });
            });
        }

        private void CheckSMS(UnityAction<bool> action) {
            SMSInfo info = new SMSInfo();
            info.phone = PhoneNum.text;
            info.code = IDCode.text;
            Controller.Call<MobShare>().SMSCommitCode(info, action);
        }

        private void SetSumbmit() {
            Submit.interactable = !phoneNumState && !IDCodeState;
        }
    }
}
