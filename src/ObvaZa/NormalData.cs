using System;
using System.Collections;
using RabbitSQLite;
using UnityEngine;

namespace ObvaZa
{
    /// <summary>
    /// Odds and ends a view hands to the next: an address, an index, an article id and icon
    /// atlases.
    /// </summary>
    public class NormalData : SQLObject
    {
        public string url;
        public int index;
        public int artID;
        public AssetBundle ab;
        public AssetBundle icos;
    }

    /// <summary>
    /// A notice of the user (getmessage); IsRead is 1 once shown.
    /// </summary>
    [Serializable]
    public class MessageInfo : SQLObject
    {
        public int ID;
        public string Title;
        public string Message;
        public string CreateTime;
        public int IsRead;
    }

    /// <summary>
    /// The phone number and the code it received.
    /// </summary>
    [Serializable]
    public class SMSInfo : SQLObject
    {
        public string phone;
        public string code;
    }

    /// <summary>
    /// QQ sign-in data from the sharing SDK; userID is the QQ identity.
    /// </summary>
    [Serializable]
    public class QQAuthInfo : SQLObject
    {
        public string userID;
    }

    /// <summary>
    /// QQ sign-in result from the sharing SDK; MobShare attaches the credential table (as
    /// creden and as it came) and its openid.
    /// </summary>
    [Serializable]
    public class QQResultInfo : SQLObject
    {
        public Credential creden;
        public Hashtable credential;
        public string openid;
    }
}
