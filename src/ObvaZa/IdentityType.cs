// UserInfo.cs (global namespace, no using of ObvaZa) names these two as well.
global using IdentityType = ObvaZa.IdentityType;
global using LoginType = ObvaZa.LoginType;
// MoviePanel compares SourceInfo.select with SelectDataType.Movie: it is SelectSourceType.
global using SelectDataType = ObvaZa.SelectSourceType;

namespace ObvaZa
{
    /// <summary>
    /// The user's identity, sent by number: Visitor 0, Student 1, Teacher 2 (Routes.TypeToInt).
    /// </summary>
    public enum IdentityType
    {
        Visitor = 0,
        Student = 1,
        Teacher = 2,
    }

    /// <summary>
    /// How the account signs in.
    /// </summary>
    public enum LoginType
    {
        Phone,
        QQ,
        WeChat,
    }
}
