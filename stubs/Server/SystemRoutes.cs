// Part of the replacement for the platform's web server: the routes of the feedback, about and
// settings screens. The version info (getapkinfo) is answered by StartRoutes.
using System;
using Newtonsoft.Json.Linq;

namespace PlatformServer
{
    public static class SystemRoutes
    {
        public static void Add(Server s)
        {
            s.Post("setfeedback", SetFeedback);
        }

        /// <summary>
        /// Form uid (empty when no one is logged in) and content. Stores the feedback in the table
        /// "feedbacks"; an empty content is refused with InsertFaild, as FeedbackView refuses it
        /// (text made only of whitespace is kept).
        /// </summary>
        static object SetFeedback(Call c)
        {
            string content = c.Str("content");
            if (string.IsNullOrEmpty(content))
                return Result.Fail(ErrorCode.InsertFaild);
            var row = c.Store.Add("feedbacks", new JObject
            {
                ["Uid"] = c.Int("uid"),
                ["Content"] = content,
                ["CreateTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
            });
            return Result.Ok(((int)row["ID"]).ToString());
        }
    }
}
