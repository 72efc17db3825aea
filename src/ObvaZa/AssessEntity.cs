using System;
 using RabbitSQLite;
 using UnityEngine;

 namespace ObvaZa
 {
     public class TempSourceInfo
     {
         public int Uid;
         public int TaskID;
         public int LorePointID;
         public int SourceTypeID;
         public float Score;
     }

     /// <summary>
     /// Stored in the per-question .option files; the panel fills only TaskID, AssessID and
     /// Numbers.
     /// </summary>
     [Serializable]
     public class TempAssessInfo
     {
         public int Uid;
         public int TaskID;
         public int LorePointID;
         public int SourceTypeID;
         public float Score;
         public int AssessID;
         public int[] Numbers;
     }

     /// <summary>
     /// 试题信息对象
     /// </summary>
     [Serializable]
     public class AssessInfo : SQLObject
     {
         /// <summary>
         /// 题目ID
         /// </summary>
         public int ID;

         /// <summary>
         /// 题目对应模型ID
         /// </summary>
         public int Tid;

         /// <summary>
         /// 题目
         /// </summary>
         public string Subject;

         /// <summary>
         /// 题目类型
         /// </summary>
         public string Type;

         /// <summary>
         /// 分数
         /// </summary>
         [NonSerialized]
         public float Score;

         /// <summary>
         /// 试题创建日期
         /// </summary>
         public string CreateTime;

         /// <summary>
         /// 选项
         /// </summary>
         public Option[] Array;

         /// <summary>
         /// 答案
         /// </summary>
         public Option[] RightAnswer;

         /// <summary>
         /// 学生答案
         /// </summary>
         public StudentAssessAnswer[] StudentAnswers;

         /// <summary>
         /// Scene object set when the question is built; kept out of stored and sent data.
         /// </summary>
         [NonSerialized]
         public GameObject AssessItem;
     }


     /// <summary>
     /// 选项对象
     /// </summary>
     [Serializable]
     public class Option : SQLObject
     {
         /// <summary>
         /// 选项内容
         /// </summary>
         public string Options;

         /// <summary>
         /// 序号
         /// </summary>
         public int Number;

         /// <summary>
         /// 是否为答案，0为不是，1为是
         /// </summary>
         public int Answer;
     }

     /// <summary>
     /// 学生选取的答案
     /// </summary>
     public class StudentAssessAnswer : SQLObject
     {
         /// <summary>
         /// 学生ID
         /// </summary>
         public int Uid;

         /// <summary>
         /// 任务ID
         /// </summary>
         public int TaskID;

         /// <summary>
         /// 知识点ID
         /// </summary>
         public int LorePointID;

         /// <summary>
         /// 试题ID
         /// </summary>
         public int AssessID;

         /// <summary>
         /// 该学生选择的答案序号
         /// </summary>
         public int Number;
     }
 }
