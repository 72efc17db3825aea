using System;
using RabbitSQLite;

namespace ObvaZa
{
    /// <summary>
    /// A class: its school (Sid), creator (TeaID), teachers and students as comma-joined ids, and
    /// the signed-in user's role in it.
    /// </summary>
    [Serializable]
    public class ClassInfo : SQLObject
    {
        public int Cid;
        public int Sid;
        public int TeaID;
        public string TeaIDs;
        public string StuIDs;
        public string ClassName;
        public string College;
        public string Info;
        public string ClassContent;
        public int GradeID;
        public int MajorID;
        public string MajorName;
        public string Headpath;
        /// <summary>
        /// The creator's real name.
        /// </summary>
        public string RealName;
        public string CreateTime;
        public ClassIdentityType ClassIdentityType;
        /// <summary>
        /// Set by the class list before opening: 1 opens the class chat, 2 decides by membership.
        /// </summary>
        public int CurrentPanel;
        /// <summary>
        /// Pending applications to join, with their count.
        /// </summary>
        public int ApplyCount;
        public UserApplyInfo[] array;

        /// <summary>
        /// The date part of CreateTime, e.g. "2018-03-01" for "2018-03-01 10:20:00".
        /// </summary>
        public string GetCreateDate()
        {
            if (string.IsNullOrEmpty(CreateTime))
                return string.Empty;
            return CreateTime.Split(' ')[0];
        }
    }

    /// <summary>
    /// The user's role in a class; SuperMger is the class's manager.
    /// </summary>
    public enum ClassIdentityType
    {
        Member,
        SuperMger,
    }
}
