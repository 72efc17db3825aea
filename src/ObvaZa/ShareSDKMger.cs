using cn.sharesdk.unity3d;
using UnityEngine;

namespace ObvaZa
{
    /// <summary>
    /// Sits beside ShareSDK on the EventSystem object and hands the SDK's answers to the one
    /// callback of each kind that MobShare set last.
    /// </summary>
    [RequireComponent(typeof(ShareSDK))]
    public class ShareSDKMger : MonoBehaviour
    {
        public ShareSDK ssdk;
        public ShareSDK.EventHandler AuthResultCallBack;
        public ShareSDK.EventHandler ShareResultCallBack;
        public ShareSDK.EventHandler GetUserInfoCallBack;

        void Awake()
        {
            ssdk = GetComponent<ShareSDK>();
            ssdk.authHandler = (reqID, state, type, result) =>
            {
                if (AuthResultCallBack != null)
                    AuthResultCallBack(reqID, state, type, result);
            };
            ssdk.shareHandler = (reqID, state, type, result) =>
            {
                if (ShareResultCallBack != null)
                    ShareResultCallBack(reqID, state, type, result);
            };
            ssdk.showUserHandler = (reqID, state, type, result) =>
            {
                if (GetUserInfoCallBack != null)
                    GetUserInfoCallBack(reqID, state, type, result);
            };
        }

        /// <summary>
        /// Each returns the request id its answer carries.
        /// </summary>
        public int QQLogin()
        {
            return ssdk.Authorize(PlatformType.QQ);
        }

        public int WeChatLogin()
        {
            return ssdk.Authorize(PlatformType.WeChat);
        }

        public int QQLoginInfo()
        {
            return ssdk.GetUserInfo(PlatformType.QQ);
        }

        public int SMSLogin()
        {
            return ssdk.Authorize(PlatformType.SMS);
        }
    }
}
