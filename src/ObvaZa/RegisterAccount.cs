/*
 * Runs the first step of phone registration. As the number is typed, it is checked for format and
 * availability. A verification code is sent by SMS, with a 60-second resend countdown. On submit
 * the server verifies the code, then the phone and password are validated locally before moving to
 * the profile page with a filled UserInfo. The send-code button sits inside the verification field
 * and, like the next button, starts disabled until an available number is entered.
 */
using BralaDor;
using RabbitSQLite;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvaZa
{
    public class RegisterAccount : ShareView,IAutomationField
    {
        [ViewField]
        Button next;

        [ViewField]
        Text errorinfo;
        [ViewField]
        InputField user;
        [ViewField]
        InputField verification;
        [ViewField]
        InputField password;

        [ViewField]
        RectTransform Top;

        UserInfo userInfo;

        bool suced = false;
        /// <summary>
        /// Seconds left on the resend countdown, shown on the button and reset to 60 when the
        /// countdown ends.
        /// </summary>
        int time = 60;
        public RegisterAccount(string name) : base(name)
        {
            this.TitleName = "注册";
            this.NoTitle = true;
            this.IsGroup = ViewGroup.Register;
            this.DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            userInfo = new UserInfo();

            var btn = verification.FindChild<Button>();
            next.interactable = false;
            btn.interactable = false;
            user.onValueChanged.AddListener(value=>
            {
                // A well-formed number is sent to HasIdentifier: success enables sending and
                // submitting, and failure reports the number as already registered. A malformed
                // number disables only the send button and hides both indicators.
                if (value.IsPhoneNumber())
                {
                    Controller.Call<Routes>().HasIdentifier(value, data =>
                    {
                        if (data.Success())
                        {
                            user.FindChild<Image>().gameObject.SetActive(true);
                            next.interactable = true;
                            btn.interactable = true;
                        }
                        else
                        {
                            user.FindChild<Image>().gameObject.SetActive(false);
                            errorinfo.gameObject.SetActive(true);
                            errorinfo.text = "手机号已被注册！";
                        }
                    });
                }
                else
                {
                    btn.interactable = false;
                    user.FindChild<Image>().gameObject.SetActive(false);
                    errorinfo.gameObject.SetActive(false);
                }
            });
            
            btn.SetClick(AliSmessageSend);
            next.SetClick(AliSmessageCheck);
        }

        void AliSmessageCheck(Button arg0)
        {
            Controller.Call<Routes>().CheckCode(user.text, verification.text, (ResultData result) =>
            {
                // Local validation runs inside the server callback, after the code has been
                // checked. When it fails, errorinfo already explains why and no modal appears.
                if (!this.CollectionData())
                {
                    return;
                }

                if (result.Success())
                {
                    Controller.Call<Page>().ToPerfectInformation(this, DataModel.CreateDatas(this.userInfo));
                }
                else if (result.error == "2")
                {
                    ModalUtility.NormalModal("验证码错误");
                }
                else if (result.error == "3")
                {
                    ModalUtility.NormalModal("验证码已过期");
                }
            });
        }

        void AliSmessageSend(Button btn)
        {
            // Disabled at once so a second code cannot be requested while the send is pending.
            btn.interactable = false;

            Controller.Call<Routes>().Sendcode(user.text
                , (SMessageInfo data) =>
                {
                    Debug.LogError(data);
                    if (data.Successed())
                    {
                        btn.FindChild<Text>().text = string.Format("{0}s后重试", this.time);
                        // Each tick decrements time and relabels the button. At 0 it stops the
                        // timer, re-enables the button and phone field, restores the label and
                        // resets time to 60; starting from 60, that is the sixtieth tick.
                        BralaDor.RabbitUtility.LoopTimer(1, (timer) =>
                        {
                            this.time--;
                            btn.FindChild<Text>().text = string.Format("{0}s后重试", this.time);
                            if (this.time <= 0)
                            {
                                timer.Enabled = false;
                                btn.interactable = true;
                                this.user.interactable = true;
                                btn.FindChild<Text>().text = "获取验证码";
                                this.time = 60;
                            }
                        });
                    }
                    else
                    {
                        if (data.error == "3")
                        {
                            ModalUtility.NormalModal("手机号已被注册");
                        }
                        else
                            ModalUtility.NormalModal("验证码发送失败请重试");
                    }
                });
        }

        bool CollectionData()
        {
            errorinfo.gameObject.SetActive(false);

            // Checks run in order, and the first failure sets errorinfo and returns false: phone
            // format, then password format, then any empty field including the code.
            if (!this.user.text.IsPhoneNumber())
            {
                errorinfo.gameObject.SetActive(true);
                this.errorinfo.text = "手机号格式不正确！";
                return false;
            }
            if (!this.password.text.IsPassWord())
            {
                errorinfo.gameObject.SetActive(true);
                this.errorinfo.text = "请填使用字符+数字组合密码，最小长度6位！";
                return false;
            }
            if (string.IsNullOrEmpty(this.user.text) || string.IsNullOrEmpty(this.password.text) || string.IsNullOrEmpty(this.verification.text))
            {
                errorinfo.gameObject.SetActive(true);
                this.errorinfo.text = "请填写完整的信息！";
                return false;
            }

            userInfo.Identifier = this.user.text;
            // The password is stored in userInfo as its MD5Encrypt32 hash; the plain input is not
            // kept in the record.
            userInfo.Credential = this.password.text.MD5Encrypt32();
            userInfo.LoginType = LoginType.Phone;
            return true;
        }

        /// <summary>
        /// Builds an SMSInfo from the phone and typed code, submits it through MobShare's
        /// SMSCommitCode, and reports the outcome through action.
        /// </summary>
        void CheckSMS(UnityAction<bool> action)
        {
            SMSInfo smsInfo = new SMSInfo();
            smsInfo.phone = user.text;
            smsInfo.code = verification.text;

            Controller.Call<MobShare>().SMSCommitCode(smsInfo, action);
        }

    }
}
