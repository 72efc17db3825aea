using System;
using RabbitSQLite;

namespace ObvaZa
{
    /// <summary>
    /// An article of a task's lore point; AgoArtID is the article it was copied from.
    /// </summary>
    [Serializable]
    public class ArticleInfo : SQLObject
    {
        public int ArtID;
        public int AgoArtID;
        public int TaskID;
        public int LoreID;
        public string Dir;
        public int Mode;
        public string Title;
    }

    /// <summary>
    /// One page of the article search.
    /// </summary>
    [Serializable]
    public class PageArticle : SQLObject
    {
        public PageArticleInfo[] data;
    }

    /// <summary>
    /// An article file: it downloads as MD5 + Type.
    /// </summary>
    [Serializable]
    public class PageArticleInfo : SQLObject
    {
        public int ArtID;
        public string Title;
        public string MD5;
        public string Type;
    }

    /// <summary>
    /// A lore point of an article task.
    /// </summary>
    [Serializable]
    public class ArticleTaskInfo : SQLObject
    {
        public int LorePointID;
        public string Name;
    }

    /// <summary>
    /// A student's result on one source of a task lore point; kind is "rabbit-assess",
    /// "rabbit-video", ... and ass holds the answers of an assessment.
    /// </summary>
    [Serializable]
    public class ArticleScoreInfo : SQLObject
    {
        public int taskid;
        public int loreid;
        public string dir;
        public int artid;
        public int mode;
        public string kind;
        public string md5;
        public float score;
        /// <summary>
        /// Seconds spent.
        /// </summary>
        public double usetime;
        public AssessAnswerInfo[] ass;
    }

    /// <summary>
    /// One answered question: answer has one character per option, "1" if picked ("1010").
    /// </summary>
    [Serializable]
    public class AssessAnswerInfo : SQLObject
    {
        public int assessid;
        public int loreid;
        public string dir;
        public string answer;
        public string position;
    }

    /// <summary>
    /// What the score modal shows: score is totalScore times correctRate (0 to 1).
    /// </summary>
    [Serializable]
    public class AssessScoreInfo : SQLObject
    {
        public float score;
        public float totalScore;
        public float correctRate;
        public string userTime;
    }

    /// <summary>
    /// An article picked for a new task, by lore point and directory.
    /// </summary>
    [Serializable]
    public class TaskLorePointInfo : SQLObject
    {
        public int loreid;
        public int artid;
        public string dir;
    }
}
