// Stand-in for AnalySDK (MobTech's analytics service, Unity plug-in com.analysdk.unity3d). The
// service is not rebuilt and no caller reads anything back, so events, behaviours and users are
// accepted and recorded nowhere.
using System.Collections;

namespace com.analysdk.unity3d
{
	public static class AnalySDK
	{
		public static void trackEvent(string eventName, Hashtable eventParams) { }

		public static void behaviorStart(string behaviorName, Hashtable behaviorParams) { }

		public static void behaviorEnd(string behaviorName, Hashtable behaviorParams) { }

		public static void userRegist(ALSDKUser user) { }
	}

	/// <summary>A user as the analytics service records it.</summary>
	public class ALSDKUser
	{
		public enum ActionType
		{
			ACOUNT_REGIST,
		}

		public string uid;
		public string regType;
		public string regChannel;
		public ActionType actionType;
		public string nickName;
		public string userType;
		public Hashtable customProperties;

		public ALSDKUser(string uid, string regType, string regChannel, ActionType actionType)
		{
			this.uid = uid;
			this.regType = regType;
			this.regChannel = regChannel;
			this.actionType = actionType;
		}

		/// <summary>The user's values by the SDK's key names, as handed to the native side.</summary>
		public Hashtable HashtableValue()
		{
			Hashtable table = new Hashtable();
			table["uid"] = uid;
			table["regType"] = regType;
			table["regChannel"] = regChannel;
			table["actionType"] = actionType.ToString();
			table["nickName"] = nickName;
			table["userType"] = userType;
			table["customProperties"] = customProperties;
			return table;
		}
	}
}
