using System;

/// <summary>
/// The credential table of a sign-in through the sharing SDK (QQResultInfo, WeChatAuthInfo);
/// no caller reads a field of it.
/// </summary>
[Serializable]
public class Credential
{
}
