using BralaDor;
using UnityEngine.Events;

namespace ObvaZa
{
    /// <summary>
    /// Phone verification codes: the server sends the code by SMS and checks what the user typed.
    /// </summary>
    public class SMSMger
    {
        private static SMSMger instance;

        public static SMSMger Instance
        {
            get
            {
                if (instance == null)
                    instance = new SMSMger();
                return instance;
            }
        }

        /// <summary>
        /// Has a code sent to info.phone; a failed send shows a notice.
        /// </summary>
        public void GetMessage(SMSInfo info)
        {
            Controller.Call<Routes>().Sendcode(info.phone, (SMessageInfo result) =>
            {
                if (result == null || !result.Successed())
                    ModalUtility.NormalModal("验证码发送失败请重试");
            });
        }

        /// <summary>
        /// Checks info.code for info.phone; action gets whether it is right.
        /// </summary>
        public void CommitCode(SMSInfo info, UnityAction<bool> action)
        {
            Controller.Call<Routes>().CheckCode(info.phone, info.code, (ResultData result) =>
            {
                if (action != null)
                    action(result.Success());
            }, (string error) =>
            {
                if (action != null)
                    action(false);
            });
        }
    }
}
