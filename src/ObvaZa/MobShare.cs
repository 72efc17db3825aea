/*
 * Wraps the ShareSDK and SMS components for social sharing, verification codes, and QQ, WeChat and
 * SMS login. Each share or login method fetches ShareSDKMger from the current EventSystem's
 * GameObject, starts a request and keeps the request ID it returns. It then installs a lambda on
 * one of the manager's callbacks, and that lambda acts only when the reported ID matches. Because
 * each handler is assigned rather than added, a later call replaces the handler of an earlier one
 * on the same callback, so only the latest request there reaches its caller. Successful results
 * are encoded with MiniJSON and parsed into typed info objects passed to the caller's action.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using cn.sharesdk.unity3d;
using UnityEngine.Events;
using BralaDor;
using System;

namespace ObvaZa
{
public class MobShare :Controller{

	public   MobShare()
	{
	}

    //发送短信验证码
    public void SMSGetMessage(SMSInfo info)
    {
        // Hands the request straight to the SMSMger singleton; no result comes back through this
        // method.
        SMSMger.Instance.GetMessage(info);
    }
    //提交验证码
    public void SMSCommitCode(SMSInfo info,UnityAction<bool> action)
    {
        // The action receives the verification outcome as a bool from SMSMger.
        SMSMger.Instance.CommitCode(info,action);
    }

	public void ShareQQFriend(string url, string title, string context,PlatformType sharetype = PlatformType.QQ)
	{
		// ShareSDK and ShareSDKMger must both be components on the current EventSystem's
		// GameObject, otherwise GetComponent returns null and the calls below throw.
		ShareSDK ssdk = EventSystem.current.GetComponent<ShareSDK>();
		ShareSDKMger mger = EventSystem.current.GetComponent<ShareSDKMger>();

		ShareContent content = new ShareContent();
		content.SetText(context);
        content.SetTitle(title);
		content.SetImageUrl(Config.config.ServerUrl + "/storage/walkclass/image/rabbitshareicon.png");
		content.SetTitleUrl(url);
		// The same url serves as both title link and page link, matching the Webpage share type
		// set below.
		content.SetUrl(url);
		content.SetThumbImageUrl(Config.config.ServerUrl + "platform/storage/walkclass/image/rabbitshareicon.png");
		content.SetShareType((int)ContentType.Webpage);
		// Stays 0 when sharetype is neither QQ nor WeChat: nothing is shared, yet the handler
		// below is still installed and compares incoming IDs against 0.
		int ReqID = 0;
		if (sharetype == PlatformType.QQ)
		{
			ReqID = ssdk.ShareContent(PlatformType.QQ, content);
		}
		else if (sharetype == PlatformType.WeChat)
		{
			ReqID = ssdk.ShareContent(PlatformType.WeChat, content);
		}
		
        // Replaces any share handler already on the manager; replies for other request IDs are
        // ignored, and Cancel only logs.
        mger.ShareResultCallBack = (reqID, state, type, result) =>
        {
            if (reqID == ReqID)
            {
                if (state == ResponseState.Success)
                {
					ModalUtility.NormalModal("分享成功！");
                    UnityEngine.Debug.Log("Success !");
                }
                else if (state == ResponseState.Fail)
                {
					ModalUtility.NormalModal("分享失败！");
                    UnityEngine.Debug.Log("Fail !");
                }
                else if (state == ResponseState.Cancel)
                {
                    UnityEngine.Debug.Log("Cancel !");
                }
            }

        };
    }

    //QQ授权获取openID
    public void QQLogin(UnityAction<QQAuthInfo> action)
    {
        // Turned on before the request and off in the callback, which clears it for any reply,
        // even one whose ID does not match.
        ViewWrapper.LoadingState(true);
        ShareSDKMger mger = EventSystem.current.GetComponent<ShareSDKMger>();
        int ReqID = mger.QQLogin();

        mger.AuthResultCallBack = (reqID, state, type, result) =>
        {
            ViewWrapper.LoadingState(false);
            if (reqID == ReqID)
            {
                if (state == ResponseState.Success)
                {
					// Success data comes from the stored QQ auth info, not from result; it is
					// turned into JSON so JsonUtility can fill the QQAuthInfo fields whose names
					// match its keys.
					Hashtable authInfo = mger.ssdk.GetAuthInfo(PlatformType.QQ);
                    UnityEngine.Debug.Log("Success !");

					string str = MiniJSON.jsonEncode(authInfo);
					QQAuthInfo qqAuthInfo =  JsonUtility.FromJson<QQAuthInfo>(str);
                    UnityEngine.Debug.Log("authInfo:"+str);
                    if(action!=null)
                        action(qqAuthInfo);
                }
                else if (state == ResponseState.Fail)
                {
					ModalUtility.NormalModal("QQ登录失败！");
                    // On failure, result is read for stack and msg entries, which are only logged.
                    UnityEngine.Debug.Log("fail! throwable stack = " + result["stack"] + "; error msg = " + result["msg"]);
                }
                else if (state == ResponseState.Cancel)
                {
                    UnityEngine.Debug.Log("cancel !");
                }
            }
        };

    }

    //微信授权获取openID
    public void WeChatLogin(UnityAction<WeChatAuthInfo> action)
    {
        ViewWrapper.LoadingState(true);
        ShareSDKMger mger = EventSystem.current.GetComponent<ShareSDKMger>();
        int ReqID = mger.WeChatLogin();

        mger.AuthResultCallBack = (reqID, state, type, result) =>
        {
            ViewWrapper.LoadingState(false);
            if (reqID == ReqID)
            {
                if (state == ResponseState.Success)
                {
					// Same flow as the QQ variant above, reading the WeChat auth info instead.
					Hashtable authInfo = mger.ssdk.GetAuthInfo(PlatformType.WeChat);
					string str = MiniJSON.jsonEncode(authInfo);
                    
                    UnityEngine.Debug.Log("Success !");

					WeChatAuthInfo wcAuthInfo =  JsonUtility.FromJson<WeChatAuthInfo>(str);
                    UnityEngine.Debug.Log("authInfo:"+str);
                    if(action!=null)
                        action(wcAuthInfo);
                }
                else if (state == ResponseState.Fail)
                {
                    ModalUtility.NormalModal("微信登录失败！");
                    UnityEngine.Debug.Log("fail! throwable stack = " + result["stack"] + "; error msg = " + result["msg"]);
                }
                else if (state == ResponseState.Cancel)
                {
                    UnityEngine.Debug.Log("cancel !");
                }
            }
        };
    }
    //获取QQUSER INFO 方法一
	public void QQLoginInfo(UnityAction<QQAuthInfo> action){
		ViewWrapper.LoadingState(true);
		ShareSDKMger mger = EventSystem.current.GetComponent<ShareSDKMger>();
        int ReqID = mger.QQLoginInfo();

        // Shares GetUserInfoCallBack with GetUserInfo, so whichever of the two was called last
        // receives the reply.
        mger.GetUserInfoCallBack = (reqID, state, type, result) =>
        {
			ViewWrapper.LoadingState(false);
            if (reqID == ReqID)
            {
                if (state == ResponseState.Success)
                {
                    Hashtable authInfos = mger.ssdk.GetAuthInfo(PlatformType.QQ);
                    string str = MiniJSON.jsonEncode(authInfos);
                    
                    QQAuthInfo qqAuthInfo =  JsonUtility.FromJson<QQAuthInfo>(str);
                    UnityEngine.Debug.Log("authInfo:"+str);
                    if(action!=null)
                        action(qqAuthInfo);
                }
                else if (state == ResponseState.Fail)
                {
					ModalUtility.NormalModal("QQ登录失败！");
					UnityEngine.Debug.Log("fail! throwable stack = " + result["stack"] + "; error msg = " + result["msg"]);
                }
                else if (state == ResponseState.Cancel)
                {
                    UnityEngine.Debug.Log("cancel !");
                }
            }
        };

	}
    //短信登录
    public void SMSLogin(UnityAction<SMSAuthInfo> callback)
    {
        ShareSDKMger mger = EventSystem.current.GetComponent<ShareSDKMger>();
        // No loading indicator is shown for this flow.
        int ReqID = mger.SMSLogin();

        mger.AuthResultCallBack = (reqID, state, type, result) =>
        {
            if (reqID == ReqID)
            {
                if (state == ResponseState.Success)
                {
                    UnityEngine.Debug.Log("Success !");
                    // Unlike the other logins, the returned result table itself is parsed, and
                    // with RabbitJson rather than JsonUtility.
                    string str = MiniJSON.jsonEncode(result);
                    SMSAuthInfo sms = RabbitJson.ConvertJson<SMSAuthInfo>(str);
                    if (callback != null) callback(sms);
                }
                else if (state == ResponseState.Fail)
                {
                    //登录失败
                    ModalUtility.NormalModal("短信登录失败！");
                    UnityEngine.Debug.Log("Fail !");
                }
                else if (state == ResponseState.Cancel)
                {
                    UnityEngine.Debug.Log("Cancel !");
                }
            }
        };
    }
	//方法一 获取用户信息
	public void GetUserInfo(UnityAction<QQResultInfo> action)
	{
		// No loading state and no Fail or Cancel handling: only a matching Success reply reaches
		// action.
		ShareSDKMger mger = EventSystem.current.GetComponent<ShareSDKMger>();
		int ReqID = mger.QQLoginInfo();

		mger.GetUserInfoCallBack = (reqID, state, type, result) =>
		{
			if (reqID == ReqID)
			{
				if (state == ResponseState.Success)
				{
					UnityEngine.Debug.Log("get user info result :");
					// The whole result is encoded and parsed into QQResultInfo; the JSON is also
					// written to the log at error level.
					string str = MiniJSON.jsonEncode(result);
					UnityEngine.Debug.LogError("JSON:"+str);
					UnityEngine.Debug.Log("Get userInfo success !Platform :" + type);
						QQResultInfo userInfo = JsonUtility.FromJson<QQResultInfo>(str);
						if(action!=null)
						action(userInfo);
				}
			}

		};

	}
	//方法二 QQ登陆
	public void QQLogin(UnityAction<QQResultInfo> action)
	{
		ViewWrapper.LoadingState(true);
		ShareSDKMger mger = EventSystem.current.GetComponent<ShareSDKMger>();
		int ReqID = mger.QQLogin();
 
		mger.AuthResultCallBack =  (reqID, state, type, result) =>
		{
			ViewWrapper.LoadingState(false);
			if (reqID == ReqID)
			{
				if (state == ResponseState.Success)
				{
					
					// When action is null the reply is dropped without parsing.
					if(action!=null){
						string str = MiniJSON.jsonEncode(result);
						UnityEngine.Debug.Log("result:"+str);
						QQResultInfo userInfo2 = JsonUtility.FromJson<QQResultInfo>(str);
						// The nested credential table is encoded on its own and parsed into
						// Credential, then attached as creden.
						string str1 = MiniJSON.jsonEncode(result["credential"]);
						Credential crede = JsonUtility.FromJson<Credential>(str1);
						userInfo2.creden = crede;

						// Scans the credential table for an openid key; when it is found, the raw
						// table and the openid string are copied onto userInfo2. Without that key,
						// openid keeps whatever JsonUtility set. If credential is missing or not a
						// Hashtable, the as cast yields null and the foreach throws.
						foreach (System.Collections.DictionaryEntry de in result["credential"] as System.Collections.Hashtable) 
						{ 
							Console.WriteLine(de.Key);
							Console.WriteLine(de.Value);
							if (Equals(de.Key, "openid")) { 
								userInfo2.credential = result["credential"] as System.Collections.Hashtable;
								userInfo2.openid = de.Value.ToString();
							}
							Console.WriteLine("____________________________________________");
						}
						 action(userInfo2);
					}
						
				}
				else if (state == ResponseState.Fail)
				{
					ModalUtility.NormalModal("QQ登录失败！");
					UnityEngine.Debug.Log("fail! throwable stack = " + result["stack"] + "; error msg = " + result["msg"]);
				}
				else if (state == ResponseState.Cancel)
				{
					UnityEngine.Debug.Log("cancel !");
				}
			}
		};

	}



}

}
