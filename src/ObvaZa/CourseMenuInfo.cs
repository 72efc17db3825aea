/*
 * Plain course-menu record: CopySelectCourse shows Name on a toggle, matches CourseID against the
 * task, and sends Type as dir.
 */
using System;

namespace ObvaZa
{
	public class CourseMenuInfo : RabbitSQLite.SQLObject
	{
		public int CourseID;
		public string Name;
		public DateTime CreateTime;
		public string Info;
		public int Uid;
		public string entension;
		public string MD5;
		public string Type;
		public int Sid;
        public int PID;
	}
}
