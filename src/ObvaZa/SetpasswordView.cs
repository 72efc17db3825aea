/*
 * Lets a user set a new password for the identifier held in the view's data. The submit button is
 * enabled only while both input fields are non-empty. Clicking it checks that the two entries
 * match and pass the IsPassWord rule, then sends a 32-character MD5 hash of the password to the
 * server. A successful reply returns to the login view and registers a handler that clears the
 * remembered view group when the view is backed out of. A failed reply shows a modal.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa
{
    public class SetpasswordView : ScrollView, IAutomationField
    {
        #region ViewField
        [ViewField]
        InputField InputField1;
        [ViewField]
        InputField InputField2;
        [ViewField]
        Button Submit;
        [ViewField]
        Button Check;
        [ViewField]
        Text errorinfo;
        [ViewField]
        RectTransform Label;
        #endregion
        /// <summary>
        /// True while the first input field is empty; together with state2 it decides in SetSumbmit
        /// whether the button can be pressed.
        /// </summary>
        bool state1;
        bool state2;
        string userName;
        public SetpasswordView(string name) : base(name)
        {
            TitleName = "设置密码";
            IsGroup = ViewGroup.Remenber;
            DontCache = true;
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            // Seeds both flags from any prefilled text before the listeners exist, so the button
            // state is right before the first edit.
            state1 = string.IsNullOrEmpty(InputField1.text);
            state2 = string.IsNullOrEmpty(InputField2.text);
            SetSumbmit();
            InputField1.onValueChanged.AddListener(delegate (string value)
            {
                state1 = string.IsNullOrEmpty(value);
                SetSumbmit();
            });
            InputField2.onValueChanged.AddListener(delegate (string value)
            {
                state2 = string.IsNullOrEmpty(value);
                SetSumbmit();
            });
            userName = data.GetData<UserInfo>().Identifier;
            // The label's own text is used as a format string, and its {0} placeholder is filled
            // with the user identifier.
            string txt = Label.FindChild<Text>(string.Empty).text;

            Label.FindChild<Text>(string.Empty).text = string.Format(txt, userName);
            Submit.onClick.AddListener(delegate ()
            {
                // Hides any earlier error first. When both checks fail, the mismatch message is
                // the one shown, because it is set last and overwrites the format message.
                SetError(false);
                bool same = CheckSame();
                bool check = CheckTrue();
                if (!check)
                {
                    SetError(true,"请填使用字符+数字组合密码，最小长度6位！");
                }
                if (!same)
                {
                    SetError(true,"两个密码不同，请重新输入！");
                }
                if (same && check)
                {
                    // Only the hash of the first field's text is sent, which is safe to use
                    // because the two fields were just checked to be equal.
                    string md5 = RegexUtility.MD5Encrypt32(InputField1.text);
                    Controller.Call<Routes>().SetPassword(userName,md5,delegate (ResultData data)
                    {
                        if (data.Success())
                        {
                            ModalUtility.NormalModal("密码设置成功！");
                            Controller.Call<Page>().BackToLoginView(this);
                            onBacked += delegate (ShareView view)
                            {
                                ViewWrapper.ClearCurrentGroup(ViewGroup.Remenber);
                            };
                        }
                        else
                        {
                            ModalUtility.NormalModal("密码与原密码相同修改失败！");
                        }
                    });
                }
            });
        }

        private void SetSumbmit()
        {
            // Example: text in the first field but none in the second leaves state2 true, so the
            // button stays disabled.
            Submit.interactable = !state1 && !state2;
        }
        bool CheckSame()
        {
            return InputField1.text == InputField2.text;
        }
        bool CheckTrue()
        {
            return InputField1.text.IsPassWord();
        }

        void SetError(bool state, string content = "")
        {
            errorinfo.gameObject.SetActive(state);
            errorinfo.text = content;
        }
    }
}
