/*
 * Maps a user record to an SQLTable, tagging each field with its column type, and derives display
 * values from it. Verification, sex text, job text and the profile icon index are computed from
 * Sex, IdentityType, RealName, GradeID and CourseIDs. Equals compares only a handful of profile
 * fields.
 */
using RabbitSQLite;
using UnityEngine;
using System.Security;
using System;

public class UserInfo : SQLTable
{
    [Key, DataType(SQLType.TEXT)]
    public int ID;
    [DataType(SQLType.TEXT)]
    public string Identifier;
    [DataType(SQLType.TEXT)]
    public string Credential;
    [DataType(SQLType.TEXT)]
    public string RealName;
    [DataType(SQLType.TEXT)]
    public string Name;
    [DataType(SQLType.TEXT)]
    public int Sex;
    [DataType(SQLType.TEXT)]
    public string RegTime;
    [DataType(SQLType.TEXT)]
    public string RegIP;
    [DataType(SQLType.TEXT)]
    public string LastIP;
    [DataType(SQLType.INTEGER)]
    public IdentityType IdentityType;
    [DataType(SQLType.INTEGER)]
    public LoginType LoginType;

    [DataType(SQLType.TEXT)]
    public int Sid;
    [DataType(SQLType.TEXT)]
    public string SchoolName;

    [DataType(SQLType.TEXT)]
    public string SNO;
    [DataType(SQLType.INTEGER)]
    public int MajorID;
    [DataType(SQLType.TEXT)]
    public string MajorName;
    [DataType(SQLType.INTEGER)]
    public int GradeID;
    [DataType(SQLType.TEXT)]
    public string CourseIDs;

    [DataType(SQLType.TEXT)]
    public string Headpath;
    [DataType(SQLType.TEXT)]
    public string Identity;

    public UserInfo()
    { }



    public bool IsVerify()
    {
        // Every user needs a real name and a non-zero grade, and anyone who is not a student also
        // needs course IDs; e.g. a teacher with empty CourseIDs is unverified.
        bool isverify = (!string.IsNullOrEmpty(RealName)) && (GradeID != 0);
        bool teachercourse = !string.IsNullOrEmpty(CourseIDs);

        if (IdentityType == IdentityType.Student)
        {
            return isverify;
        }

        return isverify && teachercourse;
    }



    // 获取性别文本
    public string GetSex()
    {
        // Only 0 gives 女; every other value gives 男.
        return (Sex == 0) ? "女" : "男";
    }

    //  身份文本
    public string GetJob()
    {
        if (IdentityType == IdentityType.Student)
        {
            return "学生";
        }
        else if (IdentityType == IdentityType.Teacher)
        {
            return "老师";
        }
        // Any other identity type yields an empty string.
        return string.Empty;
    }

    // 个人中心图标
    public int GetIcoIndex()
    {
        // For a student, Sex 1 gives 0 and Sex 0 gives 1; for a teacher, Sex 1 gives 2 and Sex 0
        // gives 3. Any other sex value or identity leaves -1.
        int current_index = -1;

        // 学生
        if (IdentityType == IdentityType.Student)
        {
            if (Sex == 1) {
                current_index = 0;
            }

            if (Sex == 0) {
                current_index = 1;
            }
        }

        // 老师
        if (IdentityType == IdentityType.Teacher)
        {
            if (Sex == 1) {
                current_index = 2;
            }

            if (Sex == 0) {
                current_index = 3;
            }
        }
        return current_index;
    }

    /// <summary>
    /// 使用不推荐的方式
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public override bool Equals(object obj)
    {
        bool state = true;
        // Two UserInfo objects match when RealName, SNO, Sex, MajorID and Headpath agree, whatever
        // their ID or other fields; any other object falls back to base.Equals.
        if (obj is UserInfo)
        {
            UserInfo temp = obj as UserInfo;
            if (this.RealName != temp.RealName ||
                this.SNO != temp.SNO ||
                this.Sex != temp.Sex ||
                this.MajorID != temp.MajorID ||
                this.Headpath != temp.Headpath)
            {
                state = false;
            }
            return state;
        }
        return base.Equals(obj);
    }
}
