/*
 * Holds one user application: ids, real name, sex, student number, school and major names,
 * creation time and identity type. It also carries a NonSerialized array of the same type. GetSex
 * turns the numeric sex into display text.
 */
using System;
using RabbitSQLite;
namespace ObvaZa
{
    public class UserApplyInfo:SQLObject
    {
        [DataType(SQLType.INTEGER)]
        public int ID;
        [DataType(SQLType.INTEGER)]
        public string Uid;//用户id
        [DataType(SQLType.INTEGER)]
        public string Cid;

        [DataType(SQLType.INTEGER)]
        public string Sid;
        [DataType(SQLType.TEXT)]
        public string RealName;//用户姓名

        [DataType(SQLType.TEXT)]
        public int Sex;//用户性别  
        [DataType(SQLType.TEXT)]
        public string SNO;//用户学号

        [DataType(SQLType.TEXT)]
        public string SchoolName;//学校名字

        [DataType(SQLType.TEXT)]
        public string MajorName;//专业名字

        [DataType(SQLType.TEXT)]
        public string CreateTime;//申请时间
        [DataType(SQLType.INTEGER)]
        public IdentityType IdentityType;
        [NonSerialized]
        public UserApplyInfo[] array;
        /// <summary>
        /// 0 gives "女". Every other value, including unexpected ones such as 2, gives "男".
        /// </summary>
        public string GetSex()
        {
            return Sex == 0 ? "女" : "男";
        }
    }
}
