using System;
using RabbitSQLite;

namespace ObvaZa
{
    [Serializable]
    public class SchoolInfo : SQLObject
    {
        public int ID;
        public string Name;
    }

    /// <summary>
    /// A lore point a school holds; SourceSqlDataMger keeps the current school's in SQLite.
    /// </summary>
    [Serializable]
    public class SchoolLore : SQLTable
    {
        [DataType(SQLType.INTEGER)]
        public int SchoolID;
        [DataType(SQLType.INTEGER)]
        public int LoreID;
    }

    /// <summary>
    /// ID, DID and Name come from getmajor; MajorID and MajorName from the task filter. Courses
    /// of the major have Mid equal to DID.
    /// </summary>
    [Serializable]
    public class MajorInfo : SQLObject
    {
        public int ID;
        public int DID;
        public string Name;
        public int MajorID;
        public string MajorName;
    }

    /// <summary>
    /// ID and Name come from getgrade; GradeID and GradeName from the task filter.
    /// </summary>
    [Serializable]
    public class GradeInfo : SQLObject
    {
        public int ID;
        public string Name;
        public int GradeID;
        public string GradeName;
    }

    /// <summary>
    /// A course of a major (Mid): ID and Name from getcourse, CourseID and CourseName from the
    /// task filter.
    /// </summary>
    [Serializable]
    public class CourseInfo : SQLObject
    {
        public int ID;
        public int Mid;
        public string Name;
        public int CourseID;
        public string CourseName;
    }
}
