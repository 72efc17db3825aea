/*
 * Password-change screen. Submit runs ChangePassWord, which first checks all three fields with
 * RegexUtility.IsPassWord and then checks that the new and repeated passwords match. Only when
 * both checks pass does SendChangePassWord run. It hashes the old and new passwords with
 * MD5Encrypt32 and sends them with the current user's identifier. On success it shows a modal,
 * clears and logs out the user and opens the login view. On failure it shows a modal only for the
 * two handled error codes.
 */
using UnityEngine;
using UnityEngine.UI;
using BralaDor;

namespace ObvaZa
{
    public class RepasswordView : ScrollView, IAutomationField
    {
        [ViewField] InputField oldpass;
        [ViewField] InputField pass;
        [ViewField] InputField repass;
        [ViewField] Button Submit;
        [ViewField] Text errorinfo;

        public RepasswordView(string name) : base(name)
        {
            this.TitleName = "修改密码";
        }

        protected override void Initialize(GameObject go)
        {
            base.Initialize(go);
            this.Submit.onClick.AddListener(() =>
            {
                this.ChangePassWord();
            });
        }

        /// <summary>
        /// All three fields are checked every time, because each result is stored before the
        /// combined test, and the method returns true only if every field passes.
        /// </summary>
        private bool CheckPassWord()
        {
            bool flag = RegexUtility.IsPassWord(this.oldpass.text);
            bool flag2 = RegexUtility.IsPassWord(this.pass.text);
            bool flag3 = RegexUtility.IsPassWord(this.repass.text);
            return flag && flag2 && flag3;
        }

        private bool CheckSame()
        {
            return this.pass.text == this.repass.text;
        }

        private void SendChangePassWord()
        {
            // Only the old and new passwords are hashed and sent; the repeat field is used solely
            // for the comparison in CheckSame.
            string oldPwd = RegexUtility.MD5Encrypt32(this.oldpass.text);
            string pwd = RegexUtility.MD5Encrypt32(this.pass.text);
            Controller.Call<Routes>().ChangePassword(oldPwd, UserMger.Ins.User.Identifier, pwd, delegate (ResultData data)
            {
                if (data.Success())
                {
                    ModalUtility.NormalModal("密码设置成功，请重新登录！");
                    // Clears the user, goes back through the title bar, logs out and then opens
                    // the login view, in that order.
                    UserMger.Ins.ClearUser();
                    ViewWrapper.Title.BackClick();
                    UserMger.Ins.Logout(false);
                    MainView view = ViewWrapper.Find<MainView>();
                    Controller.Call<Page>().ToLoginView(this, null);
                }
                else
                {
                    // Each error code is tested separately; any code other than these two closes
                    // without a modal.
                    if (data.GetErrorCode() == ServerErrorCode.PasswordError)
                    {
                        ModalUtility.NormalModal("原密码错误！");
                    }
                    if (data.GetErrorCode() == ServerErrorCode.ServerNotFond)
                    {
                        ModalUtility.NormalModal("密码修改失败！");
                    }
                }
            });
        }

        private void ChangePassWord()
        {
            if (this.CheckPassWord())
            {
                if (this.CheckSame())
                {
                    this.SendChangePassWord();
                }
                else
                {
                    this.SetError(true, "两个密码不同，请重新输入！");
                }
            }
            else
            {
                // Format failure is reported before the match check, so mismatched fields that
                // also fail the format get this message.
                this.SetError(true, "请填使用字符+数字组合密码，最小长度6位！");
            }
        }

        /// <summary>
        /// Shows or hides the error label and sets its text; content defaults to empty.
        /// </summary>
        private void SetError(bool state, string content = "")
        {
            this.errorinfo.gameObject.SetActive(state);
            this.errorinfo.text = content;
        }
    }
}
