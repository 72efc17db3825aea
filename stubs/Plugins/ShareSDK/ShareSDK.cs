// Stand-in for ShareSDK (MobTech's sign-in and share service, Unity plug-in cn.sharesdk.unity3d).
// The service is not rebuilt. Sign-in (Authorize, GetUserInfo) answers with the user id in the
// environment variable SHARESDK_USER_ID, read at the call, and fails without one; sharing reports
// success. Like the SDK, every answer comes back through the handler fields on a later frame.
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace cn.sharesdk.unity3d
{
	public enum PlatformType
	{
		SMS = 19,
		WeChat = 22,
		QQ = 24,
	}

	public enum ContentType
	{
		Webpage = 4,
	}

	public enum ResponseState
	{
		Begin = 0,
		Success = 1,
		Fail = 2,
		Cancel = 3,
	}

	/// <summary>What to share.</summary>
	public class ShareContent
	{
		/// <summary>The fields set, by the SDK's key names.</summary>
		readonly Hashtable content = new Hashtable();

		public void SetText(string text) { content["text"] = text; }
		public void SetTitle(string title) { content["title"] = title; }
		public void SetImageUrl(string imageUrl) { content["imageUrl"] = imageUrl; }
		public void SetTitleUrl(string titleUrl) { content["titleUrl"] = titleUrl; }
		public void SetUrl(string url) { content["url"] = url; }
		public void SetThumbImageUrl(string thumbImageUrl) { content["thumbImageUrl"] = thumbImageUrl; }
		public void SetShareType(int shareType) { content["shareType"] = shareType; }
	}

	/// <summary>The SDK's component; its handlers get every answer.</summary>
	public class ShareSDK : MonoBehaviour
	{
		public delegate void EventHandler(int reqID, ResponseState state, PlatformType type, Hashtable data);

		public EventHandler authHandler;
		public EventHandler shareHandler;
		public EventHandler showUserHandler;

		/// <summary>The setting that holds the signed-in user id.</summary>
		public const string UserIdVariable = "SHARESDK_USER_ID";

		int lastReqID;
		readonly Dictionary<PlatformType, Hashtable> authInfos = new Dictionary<PlatformType, Hashtable>();
		readonly Queue<Action> nextFrame = new Queue<Action>();

		public int Authorize(PlatformType platform)
		{
			int reqID = ++lastReqID;
			Hashtable user = SignIn(platform);
			nextFrame.Enqueue(() => Answer(authHandler, reqID, platform, user));
			return reqID;
		}

		public int GetUserInfo(PlatformType platform)
		{
			int reqID = ++lastReqID;
			Hashtable user = SignIn(platform);
			nextFrame.Enqueue(() => Answer(showUserHandler, reqID, platform, user));
			return reqID;
		}

		/// <summary>The stored sign-in of the platform (userID), empty before one.</summary>
		public Hashtable GetAuthInfo(PlatformType platform)
		{
			Hashtable info;
			return authInfos.TryGetValue(platform, out info) ? info : new Hashtable();
		}

		/// <summary>The content is handed on; the share reports success.</summary>
		public int ShareContent(PlatformType platform, ShareContent content)
		{
			int reqID = ++lastReqID;
			nextFrame.Enqueue(() =>
			{
				if (shareHandler != null)
				{
					shareHandler(reqID, ResponseState.Success, platform, new Hashtable());
				}
			});
			return reqID;
		}

		/// <summary>Signs in with the id the setting gives and stores it; null without one.</summary>
		Hashtable SignIn(PlatformType platform)
		{
			string userId = Environment.GetEnvironmentVariable(UserIdVariable);
			if (string.IsNullOrEmpty(userId))
			{
				authInfos.Remove(platform);
				return null;
			}
			Hashtable user = new Hashtable();
			user["userID"] = userId;
			authInfos[platform] = user;
			return user;
		}

		static void Answer(EventHandler handler, int reqID, PlatformType platform, Hashtable user)
		{
			if (handler == null)
			{
				return;
			}
			if (user != null)
			{
				handler(reqID, ResponseState.Success, platform, user);
			}
			else
			{
				Hashtable error = new Hashtable();
				error["msg"] = "not signed in: " + UserIdVariable + " is not set";
				error["stack"] = string.Empty;
				handler(reqID, ResponseState.Fail, platform, error);
			}
		}

		void Update()
		{
			for (int count = nextFrame.Count; count > 0; count--)
			{
				nextFrame.Dequeue()();
			}
		}
	}

	/// <summary>The JSON encoder that ships with the SDK.</summary>
	public static class MiniJSON
	{
		public static string jsonEncode(object json)
		{
			return JsonConvert.SerializeObject(json);
		}
	}
}
