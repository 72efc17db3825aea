/*
 * Lets a user reset a password: they enter a phone number, request a verification code, then
 * submit the code. Check can be clicked only while the phone field holds a valid phone number.
 * Submit can be clicked only when both fields are non-empty, and it calls CheckCode; on success it
 * opens the set-password view with the phone number as the identifier. Requesting a code starts a
 * 60-step countdown on the Check button and then calls FindPasswordBack.
 */
using BralaDor;
using System.Timers;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class FindpasswordView : ScrollView, IAutomationField
    {
        [ViewField]
        InputField InputField1;
        [ViewField]
        InputField InputField2;
        [ViewField]
        Button Submit;
        [ViewField]
        Button Check;

        /// <summary>
        /// state1 and state2 are true while the phone field and the code field are empty,
        /// respectively.
        /// </summary>
        bool state1;
        bool state2;
        /// <summary>
        /// Countdown counter for the Check button; it is reset to 60 when the countdown ends.
        /// </summary>
        int time=60;
        public FindpasswordView(string name) : base(name)
        {
            TitleName = "找回密码";
            IsGroup = ViewGroup.Remenber;
            DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);

            state1 = string.IsNullOrEmpty(InputField1.text);
            state2 = string.IsNullOrEmpty(InputField2.text);

            SetSumbmit();
            Check.interactable = false;

            

            InputField1.onValueChanged.AddListener((string value) => {
                Check.interactable = RegexUtility.IsPhoneNumber(value);
                state1 = string.IsNullOrEmpty(value);
                SetSumbmit();
            });

            InputField2.onValueChanged.AddListener((string value) => {
                state2 = string.IsNullOrEmpty(value);
                SetSumbmit();
            });

            Submit.onClick.AddListener(delegate
            {
                //校验验证码
                Controller.Call<Routes>().CheckCode(InputField1.text, InputField2.text, delegate (ResultData result)
                 {
                     if (result.Success())
                     {
                         UserInfo info = new UserInfo();
                         info.Identifier = InputField1.text;
                         Controller.Call<Page>().ToSetpasswordView(this, DataModel.CreateDatas(info));
                     }
                     else
                     {
                         ModalUtility.NormalModal("验证码错误;");
                     }
                 }, null);
            });

            Check.onClick.AddListener(delegate
            {
                Check.interactable = false;
                Controller.Call<Routes>().HasIdentifier(InputField1.text, (ResultData result) =>
                {
                    // A non-successful HasIdentifier result starts the countdown and sends the
                    // code, while a successful one shows the unregistered-number message and
                    // re-enables Check.
                    if (!result.Success())
                    {
                        Check.interactable = false;
                        Check.FindChild<Text>(string.Empty).text = string.Format("{0}s后重试", time);

                        // Each tick lowers time by one and updates the label, so it shows 60s,
                        // then 59s, and so on. At 0 the timer stops, Check and the phone field are
                        // enabled again, the label goes back to the request text, and time is
                        // reset to 60.
                        RabbitUtility.LoopTimer(1, delegate (Timer timer)
                        {
                            time--;
                            Check.FindChild<Text>(string.Empty).text = string.Format("{0}s后重试", time);
                            if (time <= 0)
                            {
                                timer.Enabled = false;
                                Check.interactable = true;
                                InputField1.interactable = true;
                                Check.FindChild<Text>(string.Empty).text = "获取验证码";
                                time = 60;
                            }
                        });

                        Controller.Call<Routes>().FindPasswordBack(InputField1.text, delegate (SMessageInfo backinfo)
                        {
                            // If sending fails, Check is enabled again even though the countdown
                            // keeps running.
                            if (!backinfo.Successed())
                            {
                                ModalUtility.NormalModal("验证码发送失败");
                                Check.interactable = true;
                            }
                        });
                    }
                    else
                    {
                        ModalUtility.NormalModal("此手机号未注册");
                        Check.interactable = true;
                    }
                });
            });
        }

        /// <summary>
        /// 提交验证码并返回校验结果
        /// </summary>
        void CheckSMS(UnityEngine.Events.UnityAction<bool> action)
        {
            // Passes the phone and code to SMSCommitCode, which reports the result through action.
            SMSInfo info = new SMSInfo();
            info.phone = InputField1.text;
            info.code = InputField2.text;
            Controller.Call<MobShare>().SMSCommitCode(info, action);
        }

        void SetSumbmit()
        {
            // Submit is enabled only when neither field is empty.
            Submit.interactable = !state1 && !state2;
        }
    }
}
