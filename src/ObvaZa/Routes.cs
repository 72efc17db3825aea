/*
 * Wraps the client's requests to a school-style server (classes, tasks, articles, scores, chat) as
 * callback-based methods on a controller. Nearly every method builds a relative route with
 * Config.config.GetServerUrl (or the upload and material variants) and sends it through the
 * inherited WebGet, WebPost or WebUpload. It then turns the reply text into the expected type with
 * RabbitJson.ConvertJson and passes the result to the caller's UnityAction, but only when that
 * action is non-null. POST bodies are NameValueCollections, usually with one "json" field holding
 * a serialized object; uploads build a WWWForm or a list of multipart sections. Some methods chain
 * requests: label, movie and other searches go through GetSourceSearch, two score methods wait for
 * GetSession, and UploadFile asks about a content hash before deciding whether to send bytes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;


namespace ObvaZa
{
    /// <summary>
    /// The class keeps no per-request state, so its public methods can be called in any order and
    /// can overlap. Some of them read the signed-in user from UserMger.Ins instead of taking an id:
    /// SendAssessScore, the ShowInfo UploadPics overload and GetLoreMenu. Those need a current user
    /// before they are called, while SetFeedBack checks isLogin first.
    /// </summary>
    public class Routes : BralaDor.Controller
    {
        static UnityAction<string> _sessionAction;

        #region USER
        /// <summary>
        /// 获取用户登录产生的session
        /// </summary>
        /// <param name="action"></param>
        public void GetSession(UnityAction<string> action)
        {
            // The reply goes to the caller as raw text, with no parsing.
            // SendUserTaskLoreSourceScore and GetSourceScore call this method only so that their
            // own POST is sent after the session request has answered.
            WebGet(BralaDor.Config.config.GetServerUrl("session"), (json) =>
            {
                if (action != null)
                    action(json);
            });
        }

        public void GetSourceInfo(int tid, RequireSourceType type, UnityAction<SourcesInfo[]> action)
        {
            // Convert.ToInt32 turns the RequireSourceType enum into its underlying number, so the
            // route carries a number and not the member's name; tid fills the first slot and the
            // type number the second.
            WebGet(BralaDor.Config.config.GetServerUrl("getsourceinfo/{0}/{1}", tid, Convert.ToInt32(type)), (json) =>
            {
                // The array from ConvertJson is handed over as is, with no empty or null check.
                // GetMovie relies on this and converts the array itself.
                SourcesInfo[] sources = BralaDor.RabbitJson.ConvertJson<SourcesInfo[]>(json);
                if (action != null)
                    action(sources);
            });
        }

        public void GetSourceSearch(int page, string searchName, RequireSourceType type, UnityAction<SourcesInfo[]> action)
        {
            // Without this substitution an empty or null search would leave an empty slot between
            // the hyphens of the route. GetLabelsInfo, GetMoviesInfo and the ByPage and BySearch
            // helpers all pass their search text through here unchanged, so they get this
            // placeholder when no text is given.
            if (string.IsNullOrEmpty(searchName))
                searchName = "null";
            // The page, the search text and the numeric type are joined by hyphens in that order.
            // For example, page 2 with search "cat" fills the route as getsourcesearch-2-cat-
            // followed by the movie type's number.
            WebGet(BralaDor.Config.config.GetServerUrl("getsourcesearch-{0}-{1}-{2}", page, searchName, Convert.ToInt32(type)), (json) =>
            {
                SourcesInfo[] sources = BralaDor.RabbitJson.ConvertJson<SourcesInfo[]>(json);
                if (action != null)
                    action(sources);
            });
        }

        public void GetArticleSearch(int page, string searchName, UnityAction<PageArticle> action)
        {
            // This is the same guard as in GetSourceSearch, but this route's placeholder text is
            // spelled differently, so the two methods do not share one placeholder value.
            if (string.IsNullOrEmpty(searchName))
                searchName = "nul";
            // Unlike the source search, the search text comes before the page in this route. The
            // reply is a single PageArticle and not an array.
            WebGet(BralaDor.Config.config.GetServerUrl("lorelib/getarticle/{0}/{1}", searchName, page), (json) =>
            {
                PageArticle article = BralaDor.RabbitJson.ConvertJson<PageArticle>(json);
                if (action != null)
                    action(article);
            });
        }

        public void MovieLookCopy(int id, UnityAction<ResultData> action)
        {
            // The response is parsed as one ResultData for the given id. MovieLook below has the
            // same shape but calls a different route name.
            WebGet(BralaDor.Config.config.GetServerUrl("movielookcopy-{0}", id), (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            });
        }

        public void GetLoreaAticle(int tid, UnityAction<MatchArticleInfo[]> action)
        {
            // tid selects the set of articles. The reply is parsed as MatchArticleInfo entries,
            // the same record type that GetMatchArticle's paged wrapper uses.
            WebGet(BralaDor.Config.config.GetServerUrl("lorelib/getlorearticle/{0}", tid), (json) =>
            {
                MatchArticleInfo[] sources = BralaDor.RabbitJson.ConvertJson<MatchArticleInfo[]>(json);
                if (action != null)
                    action(sources);
            });
        }


        /// <summary>
        /// Downloads a movie file, named by its hash and extension, from the upload host, and
        /// forwards progress through the optional progress callback. GetHttpLength returns its
        /// value directly, so the file length is known before the download begins.
        /// </summary>
        public void LoadLoreMovie(string md5, string ext, UnityAction<byte[]> action, UnityAction<float> progress = null)
        {
            // md5 and ext are joined with no separator, so an extension that includes its dot
            // gives a plain file name. For example, a hash with ".mp4" gives that hash followed by
            // .mp4.
            string url = BralaDor.Config.config.GetUploadUrl("{0}{1}", md5, ext);
            long length = BralaDor.Require.GetHttpLength(url);
            // The buffer is zero-filled and exactly as long as the reported length. If the length
            // is negative, this allocation throws OverflowException before any file or network
            // work happens.
            byte[] bytes = new byte[length];
            // Directory.CreateDirectory does nothing when the folder already exists, so repeated
            // downloads share the same pool folder under persistentDataPath.
            Directory.CreateDirectory(Application.persistentDataPath + "/PersonalData/MoviePool/");
            // The placeholder's name uses only the hash, so two downloads of the same hash at the
            // same time would point at one file.
            string temp1 = Application.persistentDataPath + "/PersonalData/MoviePool/" + md5 + ".Temp1";
            // The placeholder file, as large as the download, stays on disk in the pool while the
            // transfer runs.
            BralaDor.RabbitUtility.SaveFile(temp1, bytes);
            BralaDor.Require.WebDownLoad(url, (bs) =>
            {
                // The placeholder is removed before the caller's action receives the bytes.
                // File.Delete does not throw when the file is already gone, so the callback runs
                // even if something else removed it first.
                File.Delete(temp1);
                if (action != null)
                    action(bs);
            }, (process) =>
            {
                // Progress values are forwarded only when a progress callback was given, since the
                // parameter defaults to null.
                if (progress != null)
                    progress(process);
            });
        }


        public void MovieLook(int id, UnityAction<ResultData> action)
        {
            // This mirrors MovieLookCopy with the plain route name. Both return a ResultData for
            // the given id.
            WebGet(BralaDor.Config.config.GetServerUrl("movielook-{0}", id), (json) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(json);
                if (action != null)
                    action(result);
            });
        }

        public void GetSourceType(UnityAction<SourceType[]> action)
        {
            // The reply is read as an array of SourceType records that describe the available
            // kinds of source.
            WebGet(BralaDor.Config.config.GetServerUrl("getsourcetypecopy"), (json) =>
            {
                SourceType[] sources = BralaDor.RabbitJson.ConvertJson<SourceType[]>(json);
                if (action != null)
                    action(sources);
            });
        }

        public void GetTaskType(UnityAction<TaskType[]> action)
        {
            // Fetches the list of task types. The reply is parsed into TaskType entries with no
            // filtering.
            WebGet(BralaDor.Config.config.GetServerUrl("tasktype"), (data) =>
            {
                TaskType[] tt = BralaDor.RabbitJson.ConvertJson<TaskType[]>(data);
                if (action != null)
                    action(tt);
            });
        }

        public void GetStudentAnswerAssessinfo(int uid, int taskid, int tid, UnityAction<string> action)
        {
            // The route takes taskid, uid and tid in that order, which differs from the parameter
            // order uid, taskid, tid. The reply reaches the caller as raw text, so the caller does
            // any parsing.
            WebGet(BralaDor.Config.config.GetServerUrl("getreviewdata/{0}/{1}/{2}", taskid, uid, tid), (json) =>
            {
                if (action != null)
                    action(json);
            });
        }

        public void GetAssessInfo(int tid, UnityAction<AssessInfo[]> action)
        {
            // tid goes after a hyphen. The reply is an array of AssessInfo, the same type
            // GetArticleAssess and GetAssessInfosByIDs return.
            WebGet(BralaDor.Config.config.GetServerUrl("getassesscopy-{0}", tid), (json) =>
            {
                AssessInfo[] infos = BralaDor.RabbitJson.ConvertJson<AssessInfo[]>(json);
                if (action != null)
                    action(infos);
            });
        }

        public void GetArticleAssess(int artID, int mode, UnityAction<AssessInfo[]> action)
        {
            // The article id and mode both go into the path. mode is a plain number whose meaning
            // the server decides.
            WebGet(BralaDor.Config.config.GetServerUrl("lorelib/getarticleassess/{0}/{1}", artID, mode), (json) =>
            {
                AssessInfo[] infos = BralaDor.RabbitJson.ConvertJson<AssessInfo[]>(json);
                if (action != null)
                    action(infos);
            });
        }

        public void GetLabelsInfo(string search, UnityAction<LabelInfo[]> action)
        {
            // This always searches the first page (0) of label sources. A null or empty search
            // becomes GetSourceSearch's placeholder text.
            GetSourceSearch(0, search, RequireSourceType.label, (sources) =>
            {
                // The generic source records are converted to label records before the caller sees
                // them.
                LabelInfo[] labels = SourcesInfo.ToLabelInfoArray(sources);
                if (action != null)
                    action(labels);
            });
        }

        public void GetMoviesInfo(string search, UnityAction<MovieInfo[]> action)
        {
            // This is the movie counterpart of GetLabelsInfo: page 0, the movie source type, then
            // conversion to MovieInfo.
            GetSourceSearch(0, search, RequireSourceType.movie, (sources) =>
            {
                MovieInfo[] movies = SourcesInfo.ToMovieInfoArray(sources);
                if (action != null)
                    action(movies);
            });
        }

        #region 班级创建

        /// <summary>
        /// 获得总根节点架构
        /// </summary>
        /// <param name="action"></param>
        public void GetTotalClass(UnityAction<LayerTree[]> action, UnityAction<string> error = null)
        {
            // The error lambda wraps the caller's optional error callback, so a null error
            // argument is never invoked. Success and failure go to separate callbacks.
            WebGet(BralaDor.Config.config.GetServerUrl("gettotalclass"), (data) =>
            {
                // The reply is a flat array of LayerTree rows; this method does not build a nested
                // tree from them.
                LayerTree[] trees = BralaDor.RabbitJson.ConvertJson<LayerTree[]>(data);
                if (action != null)
                    action(trees);
            }, (e) =>
            {
                if (error != null)
                    error(e);
            });
        }

        /// <summary>
        /// 获得专业类2.5,主要用于教师端筛选
        /// </summary>
        /// <param name="action"></param>
        /// <param name="error"></param>
        public void GetJobInfo(UnityAction<LayerTree[]> action, UnityAction<string> error = null)
        {
            // This has the same shape as GetTotalClass, with success and error callbacks; only the
            // route differs.
            WebGet(BralaDor.Config.config.GetServerUrl("getjobinfo"), (data) =>
            {
                LayerTree[] trees = BralaDor.RabbitJson.ConvertJson<LayerTree[]>(data);
                if (action != null)
                    action(trees);
            }, (e) =>
            {
                if (error != null)
                    error(e);
            });
        }
        /// <summary>
        /// 获得课程2.5,主要用于教师分享使用
        /// </summary>
        /// <param name="action"></param>
        /// <param name="error"></param>
        public void GetCourseInfo(UnityAction<LayerTree[]> action, UnityAction<string> error = null)
        {
            // This is again the LayerTree shape with an optional error callback, here for the
            // course route.
            WebGet(BralaDor.Config.config.GetServerUrl("getcourseinfo"), (data) =>
            {
                LayerTree[] trees = BralaDor.RabbitJson.ConvertJson<LayerTree[]>(data);
                if (action != null)
                    action(trees);
            }, (e) =>
            {
                if (error != null)
                    error(e);
            });
        }

        public void GetTypeInfo(UnityAction<LayerTree[]> action, UnityAction<string> error = null)
        {
            // This is the fourth LayerTree fetch in this group; it differs from the other three
            // only in route.
            WebGet(BralaDor.Config.config.GetServerUrl("gettypeinfo"), (data) =>
            {
                LayerTree[] trees = BralaDor.RabbitJson.ConvertJson<LayerTree[]>(data);
                if (action != null)
                    action(trees);
            }, (e) =>
            {
                if (error != null)
                    error(e);
            });
        }

        /// <summary>
        /// 获得学校列表
        /// </summary>
        /// <param name="action"></param>
        public void GetSchool(UnityAction<SchoolInfo[]> action)
        {
            // There are no parameters. The whole school list comes back as SchoolInfo entries.
            WebGet(BralaDor.Config.config.GetServerUrl("getschool"), (json) =>
            {
                SchoolInfo[] schools = BralaDor.RabbitJson.ConvertJson<SchoolInfo[]>(json);
                if (action != null)
                    action(schools);
            });
        }
        /// <summary>
        /// 获得专业列表
        /// </summary>
        /// <param name="action"></param>
        public void GetMajor(UnityAction<MajorInfo[]> action)
        {
            // Returns every major as MajorInfo entries, with no filter.
            WebGet(BralaDor.Config.config.GetServerUrl("getmajor"), (json) =>
            {
                MajorInfo[] majors = BralaDor.RabbitJson.ConvertJson<MajorInfo[]>(json);
                if (action != null)
                    action(majors);
            });
        }
        /// <summary>
        /// 获得年级列表
        /// </summary>
        /// <param name="action"></param>
        public void GetGrade(UnityAction<GradeInfo[]> action)
        {
            // Returns every grade as GradeInfo entries, with no filter.
            WebGet(BralaDor.Config.config.GetServerUrl("getgrade"), (json) =>
            {
                GradeInfo[] grades = BralaDor.RabbitJson.ConvertJson<GradeInfo[]>(json);
                if (action != null)
                    action(grades);
            });
        }
        /// <summary>
        /// 获得课程列表
        /// </summary>
        /// <param name="action"></param>
        public void GetCourse(UnityAction<CourseInfo[]> action)
        {
            // Returns every course as CourseInfo entries, with no filter.
            WebGet(BralaDor.Config.config.GetServerUrl("getcourse"), (json) =>
            {
                CourseInfo[] courses = BralaDor.RabbitJson.ConvertJson<CourseInfo[]>(json);
                if (action != null)
                    action(courses);
            });
        }
        /// <summary>
        /// 绑定账号
        /// </summary>
        /// <param name="info"></param>
        /// <param name="action"></param>
        public void UserBind(UserInfo info, UnityAction<ResultData> action)
        {
            // The body is a single "json" field built from a fresh UserInfo and not from the
            // caller's object.
            NameValueCollection collection = new NameValueCollection();
            // Only the five fields copied below are set, so every other UserInfo field is posted
            // at its default value.
            UserInfo userInfo = new UserInfo();
            userInfo.ID = info.ID;
            userInfo.LoginType = info.LoginType;
            // The source's Identifier value is written into the copy's Identity property; the
            // names differ on purpose in this mapping.
            userInfo.Identity = info.Identifier;
            userInfo.Credential = info.Credential;
            userInfo.IdentityType = info.IdentityType;
            collection["json"] = BralaDor.RabbitJson.ToJson(userInfo);
            // The bind reply is read as a ResultData and passed on without being inspected.
            WebPost(BralaDor.Config.config.GetServerUrl("bind"), collection, (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            });
        }

        /// <summary>
        /// 注册账号
        /// </summary>
        /// <param name="info"></param>
        /// <param name="action"></param>
        public void Register(UserInfo info, UnityAction<ResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // Unlike UserBind, the caller's UserInfo is serialized whole, with every field.
            collection["json"] = BralaDor.RabbitJson.ToJson(info);
            WebPost(BralaDor.Config.config.GetServerUrl("register"), collection, (json) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(json);
                if (action != null)
                    action(result);
            });
        }

        /// <summary>
        /// 接受Mobile端传回的数据
        /// </summary>
        /// <param name="user"></param>
        /// <param name="pass"></param>
        /// <param name="action"></param>
        public void WebLogin(string user, string pass, UnityAction<ResultData> action)
        {
            // An empty or null user name returns at once and sends no request, so the action is
            // never called in that case. An empty password is still sent.
            if (string.IsNullOrEmpty(user))
                return;
            NameValueCollection collection = new NameValueCollection();
            // The credentials go as two plain form fields and not as a JSON body.
            collection["user"] = user;
            collection["pass"] = pass;
            WebPost(BralaDor.Config.config.GetServerUrl("weblogin"), collection, (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            });
        }
        #endregion

        /// <summary>
        /// 获得已加入班级的成员
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="action"></param>
        public void GetUserInfoByClass(int cid, UnityAction<UserInfo[]> action)
        {
            // cid goes after a hyphen. The reply is the member list as UserInfo entries.
            WebGet(BralaDor.Config.config.GetServerUrl("classuserinfo-{0}", cid), (json) =>
            {
                UserInfo[] infos = BralaDor.RabbitJson.ConvertJson<UserInfo[]>(json);
                if (action != null)
                    action(infos);
            });
        }

        public void GetClassUserInfoByTeacher(int tid, UnityAction<Layer> action)
        {
            WebGet(BralaDor.Config.config.GetServerUrl("teacherclassuserinfo-{0}", tid), (json) =>
            {
                // The reply is a flat list of rows that describe classes and their users.
                LayerTree[] infos = BralaDor.RabbitJson.ConvertJson<LayerTree[]>(json);
                // SqlDataToTreeData_Three turns the flat rows into the single nested Layer that
                // the caller receives.
                Layer layer = Layer.SqlDataToTreeData_Three(infos);
                if (action != null)
                    action(layer);
            });
        }

        /// <summary>
        /// 创建班级
        /// </summary>
        /// <param name="info"></param>
        /// <param name="action"></param>
        public void CreateClass(ClassInfo info, UnityAction<ResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // The class description is serialized into the "json" field. ReClassInfo uses the same
            // form for updates.
            collection["json"] = BralaDor.RabbitJson.ToJson(info);
            WebPost(BralaDor.Config.config.GetServerUrl("createclass"), collection, (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            });
        }

        /// <summary>
        /// 删除班级
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="action"></param>
        public void DeleteClass(int cid, UnityAction<ResultData> action)
        {
            // Deletion is a GET with the class id in the path. The trailing arguments give no
            // error or change callback and set the final flag to false, as the other delete-style
            // calls in this class do.
            WebGet(BralaDor.Config.config.GetServerUrl("deleteclass/{0}", cid), (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            }, null,null, false);
        }

        /// <summary>
        /// 更改班级
        /// </summary>
        /// <param name="info"></param>
        /// <param name="action"></param>
        public void ReClassInfo(ClassInfo info, UnityAction<ResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // This has the same body shape as CreateClass but a different route, so the server can
            // tell a new class from an update.
            collection["json"] = BralaDor.RabbitJson.ToJson(info);
            WebPost(BralaDor.Config.config.GetServerUrl("reclassinfo"), collection, (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            });
        }

        /// <summary>
        /// 删除教学任务
        /// </summary>
        /// <param name="taskids"></param>
        /// <param name="action"></param>
        public void DeleteTask(int[] taskids, UnityAction<ResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // All ids are serialized as one array, so a single request deletes several tasks.
            string json = BralaDor.RabbitJson.ToJson(taskids);
            collection["json"] = json;
            // The outgoing payload is logged before the POST.
            Debug.Log(collection["json"]);
            WebPost(BralaDor.Config.config.GetServerUrl("deletetask"), collection, (data) =>
            {
                // The reply is parsed only when an action exists, so a call without an action
                // skips conversion entirely.
                if (action != null)
                    action(BralaDor.RabbitJson.ConvertJson<ResultData>(data));
            });
        }

        /// <summary>
        /// 创建教学任务
        /// </summary>
        /// <param name="info"></param>
        /// <param name="action"></param>
        public void CreateTask(TaskInfo info, UnityAction<TaskInfo> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // The task is serialized and logged before the POST, so the exact request body appears
            // in the log.
            collection["json"] = BralaDor.RabbitJson.ToJson(info);
            Debug.Log(collection["json"]);

            WebPost(BralaDor.Config.config.GetServerUrl("createtask"), collection, (data) =>
            {
                BralaDor.alert.i("CreateTask :" + data, "#00FF00");
                // An empty reply is the only failure this method detects. It then shows a modal
                // and calls the action with null, so callers must accept a null TaskInfo.
                if (string.IsNullOrEmpty(data))
                {
                    ModalUtility.NormalModal("任务创建失败...");
                    if (action != null)
                        action(null);
                }
                else
                {
                    // Any non-empty reply is treated as the created task and parsed. The returned
                    // TaskInfo may carry server-assigned values the caller lacked.
                    if (action != null)
                        action(BralaDor.RabbitJson.ConvertJson<TaskInfo>(data));
                }
            });
        }

        /// <summary>
        /// 修改教学任务
        /// </summary>
        /// <param name="info"></param>
        /// <param name="action"></param>
        public void UpdateTask(TaskInfo info, UnityAction<TaskInfo> action)
        {
            NameValueCollection collection = new NameValueCollection();
            collection["json"] = BralaDor.RabbitJson.ToJson(info);
            // UpdateTask posts the whole TaskInfo the same way CreateTask does, only to a
            // different route.
            WebPost(BralaDor.Config.config.GetServerUrl("updatetask"), collection, (data) =>
            {
                BralaDor.alert.i("UpdateTask :" + data, "#00FF00");
                // On an empty reply the behaviour matches CreateTask: a failure modal, then the
                // action is called with null.
                if (string.IsNullOrEmpty(data))
                {
                    ModalUtility.NormalModal("修改任务失败...");
                    if (action != null)
                        action(null);
                }
                else
                {
                    if (action != null)
                        action(BralaDor.RabbitJson.ConvertJson<TaskInfo>(data));
                }
            });
        }

        /// <summary>
        /// 把任务添加到某些同学身上
        /// </summary>
        /// <param name="taskID">任务</param>
        /// <param name="users">同学</param>
        /// <param name="action">成功标记</param>
        public void AddUserTask(int taskID, List<string> users, UnityAction<bool> action)
        {
            string usersData = BralaDor.RabbitJson.ToJson(users);
            NameValueCollection collection = new NameValueCollection();
            // The task id travels as its own field beside the "json" field, which holds the list
            // of user identifier strings.
            collection["taskID"] = taskID.ToString();
            collection["json"] = BralaDor.RabbitJson.ToJson(users);
            WebPost(BralaDor.Config.config.GetServerUrl("addusertask"), collection, (json) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(json);
                // The full ResultData is reduced to the bool from Success(), so callers cannot see
                // the error code.
                if (action != null)
                    action(result.Success());
            });
        }

        /// <summary>
        /// 申请加入班级
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="uid"></param>
        /// <param name="action"></param>
        public void ApplyClass(int cid, int uid, UnityAction<ResultData> action = null)
        {
            // The final flag is false here. The only optional argument, action, defaults to null,
            // so callers that only want the modals can leave it out.
            WebGet(BralaDor.Config.config.GetServerUrl("applyclass/{0}/{1}", cid, uid), (json) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(json);
                // On success a confirmation modal is shown before the action runs, and the action
                // is called only on this branch.
                if (result.Success())
                {
                    ModalUtility.NormalModal("加入班级申请成功，请耐心等待老师审核！");
                    if (action != null)
                        action(result);
                }
                else
                {
                    // On failure no action is called; only a modal chosen from the error code is
                    // shown.
                    switch (result.GetErrorCode())
                    {
                        // A duplicate application gets its own message saying the earlier
                        // application is still pending.
                        case ServerErrorCode.DuplicationData:
                            {
                                ModalUtility.NormalModal("加入班级申请已提交 请等待老师审核!");
                                break;
                            }
                        // An error code saying the user is already in the class gets its own
                        // message.
                        case ServerErrorCode.InClass:
                            {
                                ModalUtility.NormalModal("已经在这个班级内!");
                                break;
                            }
                        // Every other error code, including any not listed here, falls into the
                        // generic retry message.
                        default:
                            {
                                ModalUtility.NormalModal("加入班级申请失败，请重试！");
                                break;
                            }
                    }
                }
            }, null, null, false);
        }

        /// <summary>
        /// 管理员审核度过
        /// </summary>
        /// <param name="msgID"></param>
        /// <param name="state"></param>
        /// <param name="action"></param>
        public void PassApply(int msgID, int state, UnityAction<ResultData> action)
        {
            // The message id and the state number both go into the path; what each state value
            // means is up to the server.
            WebGet(BralaDor.Config.config.GetServerUrl("passapply/{0}/{1}", msgID, state), (json) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(json);
                if (action != null)
                    action(result);
            });
        }

        /// <summary>
        /// 老师关注
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="cid"></param>
        /// <param name="action"></param>
        public void TeacherFollow(int uid, int cid, UnityAction<ResultData> action)
        {
            // The uid comes first and the class id second in the route. The ResultData is passed
            // on unchanged.
            WebGet(BralaDor.Config.config.GetServerUrl("teacherfollow/{0}/{1}", uid, cid), (json) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(json);
                if (action != null)
                    action(result);
            });
        }

        /// <summary>
        /// 请求要加入班级的同学信息
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="action"></param>
        public void GetApplyUsers(int cid, UnityAction<UserApplyInfo[]> action)
        {
            // Returns the pending applicants of one class as UserApplyInfo entries.
            WebGet(BralaDor.Config.config.GetServerUrl("getapplyusers-{0}", cid), (json) =>
            {
                UserApplyInfo[] applyUsers = BralaDor.RabbitJson.ConvertJson<UserApplyInfo[]>(json);
                if (action != null)
                    action(applyUsers);
            });
        }

        /// <summary>
        /// 获取消息队列
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="action"></param>
        public void GetMessage(int uid, UnityAction<MessageInfo[]> action, UnityAction<bool> change = null)
        {
            // change goes to WebGet as its fourth argument and no error callback is passed. The
            // messages are parsed from the reply only on success.
            WebGet(BralaDor.Config.config.GetServerUrl("getmessage-{0}", uid), (json) =>
            {
                MessageInfo[] messages = BralaDor.RabbitJson.ConvertJson<MessageInfo[]>(json);
                if (action != null)
                    action(messages);
            }, null, change);
        }
        /// <summary>
        /// 获得跟开任务相关的
        /// </summary>
        /// <param name="action"></param>
        public void GetPercentage(UnityAction<PercentageInfo[]> action)
        {
            // No parameters. Returns PercentageInfo entries as the server sends them.
            WebGet(BralaDor.Config.config.GetServerUrl("getpercentage"), (json) =>
            {
                PercentageInfo[] percentages = BralaDor.RabbitJson.ConvertJson<PercentageInfo[]>(json);
                if (action != null)
                    action(percentages);
            });
        }

        public void SendUserTaskLoreUseTime(int Uid, int TaksID, int LoreID, long useTime, UnityAction<ResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // All four values are posted as separate string fields. useTime is a long, so long
            // durations are not cut off.
            collection["uid"] = Uid.ToString();
            collection["taskid"] = TaksID.ToString();
            collection["loreid"] = LoreID.ToString();
            collection["usetime"] = useTime.ToString();

            WebPost(BralaDor.Config.config.GetServerUrl("setloreusetime"), collection, (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            });
        }
        public void SendUserTaskLoreSourceScore(int Uid, int TaksID, int LoreID, int SourceTypeID, float Score, UnityAction<ResultData> action)
        {

            // The session request goes first and the score POST only after it answers. The session
            // text itself is not put into the form, so this call makes two round trips.
            GetSession((session) =>
            {
                NameValueCollection collection = new NameValueCollection();
                collection["uid"] = Uid.ToString();
                collection["taskid"] = TaksID.ToString();
                collection["loreid"] = LoreID.ToString();
                collection["stid"] = SourceTypeID.ToString();
                // Score is a float turned into text with ToString, so the decimal separator
                // follows the current culture.
                collection["score"] = Score.ToString();
                Debug.Log("任务：" + TaksID + ",Uid:" + Uid + ",LoreID:" + LoreID + ",资源类型：" + SourceTypeID + ",分数：" + Score);
                WebPost(BralaDor.Config.config.GetServerUrl("setsourcescore"), collection, (data) =>
                {
                    // The raw reply is logged at error level with the source type id before it is
                    // parsed.
                    Debug.LogError("SourceTypeID:" + SourceTypeID + ",SendUserTaskLoreSourceScore:" + data);
                    ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                    if (action != null)
                        action(result);
                });
            });
        }
        /// <summary>
        /// 上传学生连连看,拼图，问答题成绩
        /// </summary>
        /// <param name="json"></param>
        /// <param name="action"></param>
        public void SendUserTaskLoreAssessScore(string json, UnityAction<ResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // The caller passes JSON that is already serialized, and it goes into the "json" field
            // unchanged.
            collection["json"] = json;

            WebPost(BralaDor.Config.config.GetServerUrl("setmoreassess"), collection, (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            });
        }

        /// <summary>
        /// 上传客户端的更多评测
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="loreid"></param>
        /// <param name="score"></param>
        /// <param name="action"></param>
        public void SendAssessScore(int taskid, int loreid, int stid, float score, string json, UnityAction<ResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // The uid comes from the user held by UserMger.Ins and not from a parameter, so a
            // current user must exist before this is called.
            collection["uid"] = UserMger.Ins.User.ID.ToString();
            collection["taskid"] = taskid.ToString();
            collection["loreid"] = loreid.ToString();
            collection["stid"] = stid.ToString();
            // score is formatted with the culture-dependent float ToString, like the score in
            // SendUserTaskLoreSourceScore.
            collection["score"] = score.ToString();
            // Extra answer data goes as pre-serialized JSON next to the individual fields.
            collection["json"] = json;

            WebPost(BralaDor.Config.config.GetServerUrl("addtaskdata"), collection, (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            });
        }


        public void SendTestUserTaskLoreAssessScore(string json, UnityAction<ResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // This is a test-mode counterpart of SendUserTaskLoreAssessScore with the same body
            // but its own route.
            collection["json"] =json;
            WebPost(BralaDor.Config.config.GetServerUrl("settestmoreassess"), collection, (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            });
        }

        public void SendTestAssessScore(string json, UnityAction<ResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // This test-mode variant forwards only the caller's JSON, with no separate id fields.
            collection["json"] = json;
            WebPost(BralaDor.Config.config.GetServerUrl("settesttaskdata"), collection, (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            });
        }
        public void GetSourceScore(int Uid, int TaksID, int LoreID, int SourceTypeID, UnityAction<TempSourceInfo> action)
        {

            // Like SendUserTaskLoreSourceScore, this waits for the session reply before posting
            // and ignores the session text.
            GetSession((session) =>
            {
                NameValueCollection collection = new NameValueCollection();
                collection["uid"] = Uid.ToString();
                collection["taskid"] = TaksID.ToString();
                collection["loreid"] = LoreID.ToString();
                collection["stid"] = SourceTypeID.ToString();
                WebPost(BralaDor.Config.config.GetServerUrl("getsourcescore"), collection, (data) =>
                {
                    Debug.LogError("SourceTypeID:" + SourceTypeID + ",GetSourceScore" + data);
                    // The reply is logged at error level, then parsed into a single
                    // TempSourceInfo.
                    TempSourceInfo result = BralaDor.RabbitJson.ConvertJson<TempSourceInfo>(data);
                    if (action != null)
                        action(result);
                });
            });
        }
        /// <summary>
        /// 获得班级下的前2个教学任务
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="action"></param>
        public void GetClassTaskInfo(int cid, UnityAction<ClassTaskInfo[]> action)
        {
            // cid goes after a hyphen. The reply is an array of ClassTaskInfo.
            WebGet(BralaDor.Config.config.GetServerUrl("getclasstaskinfo-{0}", cid), (json) =>
            {
                ClassTaskInfo[] taskInfo = BralaDor.RabbitJson.ConvertJson<ClassTaskInfo[]>(json);
                if (action != null)
                    action(taskInfo);
            });
        }
        /// <summary>
        /// 1已发送。0未发送
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="type"></param>
        /// <param name="action"></param>
        public void GetClassTypeTaskInfo(int cid, int type, UnityAction<ClassTaskInfo[]> action)
        {
            // cid and type are joined by hyphens after the route name, so type must be one of the
            // values the summary above lists.
            WebGet(BralaDor.Config.config.GetServerUrl("getclasstasktypeinfo-{0}-{1}", cid, type), (json) =>
            {
                ClassTaskInfo[] taskInfo = BralaDor.RabbitJson.ConvertJson<ClassTaskInfo[]>(json);
                if (action != null)
                    action(taskInfo);
            });
        }
        /// <summary>
        /// 学习资源详情
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="action"></param>
        public void GetLoresrcitem(int taskid, UnityAction<LoresrcInfo[]> action)
        {
            // The task id selects the learning resources. The reply is LoresrcInfo entries.
            WebGet(BralaDor.Config.config.GetServerUrl("getloresrcitem-{0}", taskid), (json) =>
            {
                LoresrcInfo[] loresrc = BralaDor.RabbitJson.ConvertJson<LoresrcInfo[]>(json);
                if (action != null)
                    action(loresrc);
            });
        }
        /// <summary>
        /// 获得文章时间
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="action"></param>
        public void GetTaskLoreUseTime(int taskid, UnityAction<TaskLoreUseTimeInfo[]> action)
        {
            // Returns one TaskLoreUseTimeInfo per entry the server reports for the task.
            WebGet(BralaDor.Config.config.GetServerUrl("gettaskloreusetime-{0}", taskid), (json) =>
            {
                TaskLoreUseTimeInfo[] useTimes = BralaDor.RabbitJson.ConvertJson<TaskLoreUseTimeInfo[]>(json);
                if (action != null)
                    action(useTimes);
            });
        }
        /// <summary>
        /// 查询账号是否被绑定
        /// </summary>
        /// <param name="user"></param>
        /// <param name="action"></param>
        public void HasIdentifier(string user, UnityAction<ResultData> action)
        {
            // The account text goes into the path after a hyphen. The ResultData tells whether it
            // is already bound.
            WebGet(BralaDor.Config.config.GetServerUrl("hasidentifier-{0}", user), (json) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(json);
                if (action != null)
                    action(result);
            });
        }

        /// <summary>
        /// 设置指定的账号的密码
        /// </summary>
        /// <param name="user"></param>
        /// <param name="pass"></param>
        /// <param name="action"></param>
        public void SetPassword(string user, string pass, UnityAction<ResultData> action)
        {
            // Only the account and the new password are sent. ChangePassword below also sends the
            // old password.
            NameValueCollection val = new NameValueCollection();
            val["user"] = user;
            val["pass"] = pass;
            WebPost(BralaDor.Config.config.GetServerUrl("setpassword"), val, (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            });
        }
        public void GetTeacherInfo(int teaID, UnityAction<UserInfo> action)
        {
            WebGet(BralaDor.Config.config.GetServerUrl("getteacherinfo-{0}", teaID), (json) =>
            {
                UserInfo result = BralaDor.RabbitJson.ConvertJson<UserInfo>(json);
                if (action != null)
                    action(result);
            });
        }

        /// <summary>
        /// 发送反馈信息
        /// </summary>
        /// <param name="content"></param>
        /// <param name="action"></param>
        public void SetFeedBack(string content, UnityAction<ResultData> action)
        {
            NameValueCollection val = new NameValueCollection();
            // uid starts as an empty string and is replaced by the current user's id only when
            // isLogin is true. Anonymous feedback is therefore posted with an empty uid field and
            // not without one.
            val["uid"] = string.Empty;
            if (UserMger.Ins.isLogin)
                val["uid"] = UserMger.Ins.User.ID.ToString();
            val["content"] = content;
            WebPost(BralaDor.Config.config.GetServerUrl("setfeedback"), val, (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            });
        }

        public void ChangePassword(string oldpass, string user, string pass, UnityAction<ResultData> action)
        {
            NameValueCollection val = new NameValueCollection();
            // The old password, the account and the new password go as three plain fields, so the
            // server can check the old one.
            val["oldpass"] = oldpass;
            val["user"] = user;
            val["pass"] = pass;
            WebPost(BralaDor.Config.config.GetServerUrl("changepassword"), val, (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            });
        }

        /// <summary>
        /// 获取任务排名
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="action"></param>
        public void GetTaskRank(int taskid, UnityAction<RankInfo[]> action)
        {
            // Returns the ranking for a task as RankInfo entries in the order the server sends
            // them.
            WebGet(BralaDor.Config.config.GetServerUrl("gettaskrank-{0}", taskid), (json) =>
            {
                RankInfo[] infos = BralaDor.RabbitJson.ConvertJson<RankInfo[]>(json);
                if (action != null)
                    action(infos);
            });
        }

        /// <summary>
        /// 得到发放任务的学习资料
        /// </summary>
        /// <param name="action"></param>
        public void GetTaskLore(UnityAction<TaskLore[]> action)
        {
            // The parameterless route returns task lore for every task. The overload
            // GetTaskLoreByID adds a task id after a hyphen.
            WebGet(BralaDor.Config.config.GetServerUrl("gettasklore"), (json) =>
            {
                TaskLore[] infos = BralaDor.RabbitJson.ConvertJson<TaskLore[]>(json);
                if (action != null)
                    action(infos);
            });
        }

        /// <summary>
        /// 根据任务ID获取文章ID和资源类型
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="action"></param>
        public void GetTaskLoreByID(int taskid, UnityAction<TaskLore[]> action)
        {

            // This differs from GetTaskLore only by the "-{taskid}" suffix on the same route name.
            WebGet(BralaDor.Config.config.GetServerUrl("gettasklore-{0}", taskid), (json) =>
            {
                TaskLore[] infos = BralaDor.RabbitJson.ConvertJson<TaskLore[]>(json);
                if (action != null)
                    action(infos);
            });
        }

        /// <summary>
        /// 获得完成某个任务所有的同学
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="action"></param>
        public void GetTaskUser(int taskid, UnityAction<UserInfo[]> action)
        {
            // Returns the users tied to the task as UserInfo entries.
            WebGet(BralaDor.Config.config.GetServerUrl("gettaskuser-{0}", taskid), (json) =>
            {
                UserInfo[] infos = BralaDor.RabbitJson.ConvertJson<UserInfo[]>(json);
                if (action != null)
                    action(infos);
            });
        }

        /// <summary>
        /// 获得文章的资源类型
        /// </summary>
        /// <param name="action"></param>
        public void GetLoreTotalSource(UnityAction<LoreSource[]> action)
        {
            // Returns every LoreSource record. GetArticleLore uses the same record type but
            // reduces it to ids.
            WebGet(BralaDor.Config.config.GetServerUrl("gettotalloresource"), (json) =>
            {
                LoreSource[] loresources = BralaDor.RabbitJson.ConvertJson<LoreSource[]>(json);
                if (action != null)
                    action(loresources);
            });
        }

        /// <summary>
        /// 班级踢出学生，设置为游客
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="uid"></param>
        /// <param name="action"></param>
        public void UnClassUser(int cid, int uid, UnityAction<ResultData> action)
        {
            // Like DeleteClass, this GET changes server state, passes no extra callbacks and sets
            // the final flag to false.
            WebGet(BralaDor.Config.config.GetServerUrl("unclassuser/{0}/{1}", cid, uid), (json) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(json);
                if (action != null)
                    action(result);
            }, null, null, false);
        }

        /// <summary>
        /// 获得文章库
        /// </summary>
        /// <param name="action"></param>
        public void GetSchoolLore(UnityAction<SchoolLore[]> action, int sid = 0, UnityAction<string> error = null)
        {
            // The route is logged at error level before the request goes out.
            Debug.LogError(string.Format("getschoollore/{0}", sid));
            // sid defaults to 0 when omitted. The caller's error callback is passed straight to
            // WebGet without a wrapper.
            WebGet(BralaDor.Config.config.GetServerUrl("getschoollore/{0}", sid), (json) =>
            {
                SchoolLore[] infos = BralaDor.RabbitJson.ConvertJson<SchoolLore[]>(json);
                if (action != null)
                    action(infos);
            }, error);
        }
        public void QRSchoolLore(int sid, UnityAction<SchoolLore[]> action)
        {
            // This takes the same sid as GetSchoolLore but uses a hyphenated route, and it has no
            // error callback.
            WebGet(BralaDor.Config.config.GetServerUrl("qrschoollore-{0}", sid), (json) =>
            {
                SchoolLore[] infos = BralaDor.RabbitJson.ConvertJson<SchoolLore[]>(json);
                if (action != null)
                    action(infos);
            });
        }

        /// <summary>
        /// 设置用户信息
        /// </summary>
        /// <param name="info"></param>
        /// <param name="action"></param>
        public void SetUserInfo(UserInfo info, UnityAction<ResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // The whole UserInfo is serialized, so any field left at its default is sent as that
            // default.
            collection["json"] = BralaDor.RabbitJson.ToJson(info);

            // The route name is used exactly as spelled, and the reply is a plain ResultData.
            WebPost(BralaDor.Config.config.GetServerUrl("seruserinfo"), collection, (json) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(json);
                if (action != null)
                    action(result);
            });
        }

        /// <summary>
        /// 获得新版本信息
        /// </summary>
        /// <param name="action"></param>
        public void GetVersionInfo(UnityAction<VersionInfo> action)
        {
            // Returns a single VersionInfo, unlike GetAllAPKInfo, which returns an array.
            WebGet(BralaDor.Config.config.GetServerUrl("getapkinfo"), (json) =>
            {
                VersionInfo result = BralaDor.RabbitJson.ConvertJson<VersionInfo>(json);
                if (action != null)
                    action(result);
            });
        }

        /// <summary>
        /// The movies of one lore point.
        /// </summary>
        public void GetMovie(int tid, UnityAction<MovieInfo[]> action)
        {
            // Uses the per-point lookup by tid and not a search, then converts the generic records
            // to MovieInfo.
            GetSourceInfo(tid, RequireSourceType.movie, (sources) =>
            {
                if (action != null)
                    action(SourcesInfo.ToMovieInfoArray(sources));
            });
        }

        public void GetMovieInfoByPage(int page, string searchName, UnityAction<MovieInfo[]> action)
        {
            // The caller chooses the page. GetMoviesInfo is the same request fixed to page 0.
            GetSourceSearch(page, searchName, RequireSourceType.movie, (movies) =>
            {
                MovieInfo[] newMovieInfos = SourcesInfo.ToMovieInfoArray(movies);
                if (action != null)
                    action(newMovieInfos);
            });
        }

        public void GetLabelInfoByPage(int page, string searchName, UnityAction<LabelInfo[]> action)
        {
            // This is the label counterpart of GetMovieInfoByPage, and an empty search gets the
            // same placeholder.
            GetSourceSearch(page, searchName, RequireSourceType.label, (labels) =>
            {
                LabelInfo[] newLabelInfos = SourcesInfo.ToLabelInfoArray(labels);
                if (action != null)
                    action(newLabelInfos);
            });
        }

        public void GetOtherInfoByPage(int page, string searchName, UnityAction<OtherInfo[]> action)
        {
            // Searches sources of the "other" type on the requested page and converts them to
            // OtherInfo.
            GetSourceSearch(page, searchName, RequireSourceType.other, (sources) =>
            {
                OtherInfo[] newOtherInfos = SourcesInfo.ToOtherInfoArray(sources);
                if (action != null)
                    action(newOtherInfos);
            });
        }
        public void GetOtherInfoBySearch(string search, UnityAction<OtherInfo[]> action)
        {
            // The same as GetOtherInfoByPage with the page fixed to 0.
            GetSourceSearch(0, search, RequireSourceType.other, (others) =>
            {
                OtherInfo[] newOtherInfos = SourcesInfo.ToOtherInfoArray(others);
                if (action != null)
                    action(newOtherInfos);

            });
        }

        /// <summary>
        /// 获得全部评测题目 测试学习
        /// </summary>
        /// <param name="action"></param>
        public void GetAssessInfos(UnityAction<TopicInfo[]> action)
        {
            // There are no parameters. Every topic comes back as TopicInfo entries.
            WebGet(BralaDor.Config.config.GetServerUrl("getassessinfoscopy"), (data) =>
            {
                TopicInfo[] infos = BralaDor.RabbitJson.ConvertJson<TopicInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }
        /// <summary>
        /// 获得指定任务的试题
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="action"></param>
        public void GetTaskAssessInfos(int taskid, UnityAction<TopicInfo[]> action)
        {
            // The task id goes after a hyphen. The reply is TopicInfo entries, the same as
            // GetAssessInfos.
            WebGet(BralaDor.Config.config.GetServerUrl("gettaskassessinfo-{0}", taskid), (data) =>
            {
                TopicInfo[] infos = BralaDor.RabbitJson.ConvertJson<TopicInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }

        /// <summary>
        /// 根据题号 批量获得题目
        /// </summary>
        /// <param name="value"></param>
        /// <param name="action"></param>
        public void GetAssessInfosByIDs(int[] value, UnityAction<AssessInfo[]> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // The requested ids are serialized into one array, so any number of topics can be
            // fetched in one POST.
            collection["json"] = BralaDor.RabbitJson.ToJson(value);
            WebPost(BralaDor.Config.config.GetServerUrl("getassessinfosbyidscopy"), collection, (json) =>
            {
                AssessInfo[] result = BralaDor.RabbitJson.ConvertJson<AssessInfo[]>(json);
                if (action != null)
                    action(result);
            });
        }

        /// <summary>
        /// 设置试卷任务的得分情况
        /// </summary>
        /// <param name="info"></param>
        /// <param name="action"></param>
        public void SettestTaskTimeScore(ExaminationTimeInfo info, UnityAction<ResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // The ExaminationTimeInfo is posted whole, and the reply is only a ResultData.
            collection["json"] = BralaDor.RabbitJson.ToJson(info);
            WebPost(BralaDor.Config.config.GetServerUrl("settesttasktimescore"), collection, (json) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(json);
                if (action != null)
                    action(result);
            });
        }

        /// <summary>
        /// 获得试卷得分情况
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="action"></param>
        public void GetTestTaskTimeScore(int taskid, UnityAction<ExaminationTimeInfo[]> action)
        {
            // Returns an array of the same ExaminationTimeInfo type that SettestTaskTimeScore
            // posts.
            WebGet(BralaDor.Config.config.GetServerUrl("gettesttasktimescore-{0}", taskid), (data) =>
            {
                ExaminationTimeInfo[] infos = BralaDor.RabbitJson.ConvertJson<ExaminationTimeInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }
        /// <summary>
        /// 根据任务id 和用户id选择试题内容
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="action"></param>
        public void GetTestTaskOption(int taskid, int uid, UnityAction<PersonalAnswerInfo[]> action)
        {
            // This overload takes both the task and the user and returns one user's answers.
            WebGet(BralaDor.Config.config.GetServerUrl("gettesttaskoption/{0}/{1}", taskid, uid), (data) =>
            {
                PersonalAnswerInfo[] result = BralaDor.RabbitJson.ConvertJson<PersonalAnswerInfo[]>(data);
                if (action != null)
                    action(result);
            });
        }
        /// <summary>
        /// 根据任务id选择试题内容
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="action"></param>
        public void GetTestTaskOption(int taskid, UnityAction<PersonalAnswerInfo[]> action)
        {
            // Same reply type as the per-user overload, but a different route that takes only the
            // task id.
            WebGet(BralaDor.Config.config.GetServerUrl("gettotaltesttaskoption/{0}", taskid), (data) =>
            {
                PersonalAnswerInfo[] result = BralaDor.RabbitJson.ConvertJson<PersonalAnswerInfo[]>(data);
                if (action != null)
                    action(result);
            });
        }

        /// <summary>
        /// 传送Web登录的用户信息 web扫码登录识别 web移动同步
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="code"></param>
        /// <param name="action"></param>
        public void MobWebLogin(int uid, string code, UnityAction<ResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // The uid and code are wrapped in a WebLoginInfo so they travel as one JSON field.
            WebLoginInfo info = new WebLoginInfo();
            info.Uid = uid;
            info.Code = code;
            collection["json"] = BralaDor.RabbitJson.ToJson<WebLoginInfo>(info);
            WebPost(BralaDor.Config.config.GetServerUrl("mobweblogin"), (collection), (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            });
        }

        /// <summary>
        /// 获得任务的前10名排名
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="action"></param>
        public void GetTestTaskRank(int taskid, UnityAction<RankInfo[]> action)
        {
            // The task id goes after a hyphen. The reply is RankInfo entries, the same type
            // GetTaskRank returns.
            WebGet(BralaDor.Config.config.GetServerUrl("gettesttaskrank-{0}", taskid), (data) =>
            {
                RankInfo[] infos = BralaDor.RabbitJson.ConvertJson<RankInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }
        /// <summary>
        /// 获得用户的登录信息
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="action"></param>
        public void GetLoginInfo(int uid, UnityAction<LoginInfo[]> action)
        {
            WebGet(BralaDor.Config.config.GetServerUrl("logininfo-{0}", uid), (data) =>
            {
                BralaDor.alert.i(data, "#00FF00");
                // The reply text is passed to the alert helper before being parsed into LoginInfo
                // entries.
                LoginInfo[] infos = BralaDor.RabbitJson.ConvertJson<LoginInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }

        #region 2.0

        /// <summary>
        /// 获得学生班级信息
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="action"></param>
        public void GetClassInfoByUser(int uid, UnityAction<ClassInfo[]> action)
        {
            // Returns the classes of one user as ClassInfo entries.
            WebGet(BralaDor.Config.config.GetServerUrl("userclassinfo-{0}", uid), (json) =>
            {
                ClassInfo[] infos = BralaDor.RabbitJson.ConvertJson<ClassInfo[]>(json);
                if (action != null)
                    action(infos);
            });
        }

        /// <summary>
        /// 获得学校班级信息
        /// </summary>
        /// <param name="sid"></param>
        /// <param name="action"></param>
        public void GetClassInfoBySchool(int sid, IdentityType type, UnityAction<ClassInfo[]> action)
        {
            // (int)type sends the enum's numeric value, so the second path segment is a number.
            WebGet(BralaDor.Config.config.GetServerUrl("schoolclassinfo/{0}/{1}", sid, (int)type), (json) =>
            {
                ClassInfo[] infos = BralaDor.RabbitJson.ConvertJson<ClassInfo[]>(json);
                if (action != null)
                    action(infos);
            });
        }

        /// <summary>
        /// 获得教师班级信息
        /// </summary>
        /// <param name="tid"></param>
        /// <param name="action"></param>
        public void GetClassInfoByTeacher(int tid, UnityAction<ClassInfo[]> action)
        {
            // Returns the classes of a teacher as ClassInfo entries.
            WebGet(BralaDor.Config.config.GetServerUrl("teacherclassinfo-{0}", tid), (json) =>
            {
                ClassInfo[] infos = BralaDor.RabbitJson.ConvertJson<ClassInfo[]>(json);
                if (action != null)
                    action(infos);
            });
        }

        public void GetSchoolClassBySearch(int sid, IdentityType type, string search, UnityAction<ClassInfo[]> action)
        {
            // type goes in as the enum value itself, without the (int) cast that
            // GetClassInfoBySchool uses.
            WebGet(BralaDor.Config.config.GetServerUrl("schoolclasssearch/{0}/{1}/{2}", sid, type, search), (data) =>
            {
                ClassInfo[] infos = BralaDor.RabbitJson.ConvertJson<ClassInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }

        public void GetStudentClassBySearch(int uid, string search, UnityAction<ClassInfo[]> action)
        {
            // The user id and the search text are the two path segments; the text is used exactly
            // as given.
            WebGet(BralaDor.Config.config.GetServerUrl("userclasssearch/{0}/{1}", uid, search), (data) =>
            {
                ClassInfo[] infos = BralaDor.RabbitJson.ConvertJson<ClassInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }

        public void GetTeacherClassBySearch(int tid, string search, UnityAction<ClassInfo[]> action)
        {
            // This matches GetStudentClassBySearch, but for a teacher id.
            WebGet(BralaDor.Config.config.GetServerUrl("teacherclasssearch/{0}/{1}", tid, search), (data) =>
            {
                ClassInfo[] infos = BralaDor.RabbitJson.ConvertJson<ClassInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }

        /// <summary>
        /// 获得任务信息
        /// </summary>
        /// <param name="tid"></param>
        /// <param name="action"></param>
        public void GetTask(int tid, UnityAction<TaskInfo[]> action)
        {
            WebGet(BralaDor.Config.config.GetServerUrl("gettask-{0}", tid), (json) =>
            {
                // Unwraps arrays that were sent as quoted strings. For example, "Ids":"[1,2]"
                // becomes "Ids":[1,2], so ConvertJson sees a real array. Every quote-bracket pair
                // in the text is rewritten, including any inside ordinary text.
                json = json.Replace("\"[", "[").Replace("]\"", "]");
                TaskInfo[] infos = BralaDor.RabbitJson.ConvertJson<TaskInfo[]>(json);
                if (action != null)
                    action(infos);
            });
        }
        /// <summary>
        /// 老师分页
        /// </summary>
        /// <param name="teacherid"></param>
        /// <param name="action"></param>

        public void GetTeacherSendedTaskByPage(int teacherid, int page, UnityAction<MultiTaskInfo> action)
        {
            // Type 1 selects tasks that have been sent. The paging itself happens in
            // GetTaskByPage.
            GetTaskByPage(teacherid, page, 1, action);
        }

        /// <summary>
        /// 分页未发的任务
        /// </summary>
        /// <param name="teacherid"></param>
        /// <param name="page"></param>
        /// <param name="action"></param>
        public void GetTeacherNotSendTaskByPage(int teacherid, int page, UnityAction<MultiTaskInfo> action)
        {
            // Type 0 selects tasks that have not been sent yet, through the same paging route.
            GetTaskByPage(teacherid, page, 0, action);
        }

        public void GetTaskByPage(int teacherid, int page, int type, UnityAction<MultiTaskInfo> action)
        {
            // The teacher and the type are joined by a hyphen and the page follows a slash. For
            // example, teacher 7, page 2, type 1 fills the route as gettask-7-1/2.
            WebGet(BralaDor.Config.config.GetServerUrl("gettask-{0}-{1}/{2}", teacherid, type, page), (json) =>
            {
                // Same unwrapping as in GetTask, here applied before parsing one MultiTaskInfo
                // page.
                json = json.Replace("\"[", "[").Replace("]\"", "]");
                MultiTaskInfo infos = BralaDor.RabbitJson.ConvertJson<MultiTaskInfo>(json);
                if (action != null)
                    action(infos);
            });
        }

        public void GetUserTask(int uid, UnityAction<TaskInfo[]> action)
        {
            WebGet(BralaDor.Config.config.GetServerUrl("getusertask-{0}", uid), (json) =>
            {
                // The user's task list needs the same removal of quoted arrays before parsing.
                json = json.Replace("\"[", "[").Replace("]\"", "]");
                TaskInfo[] infos = BralaDor.RabbitJson.ConvertJson<TaskInfo[]>(json);
                if (action != null)
                    action(infos);
            });
        }
        public void GetTotalTask(UnityAction<TaskInfo[]> action)
        {
            WebGet(BralaDor.Config.config.GetServerUrl("gettotaltask"), (json) =>
            {
                // The full task list is unwrapped the same way before it becomes TaskInfo entries.
                json = json.Replace("\"[", "[").Replace("]\"", "]");
                TaskInfo[] infos = BralaDor.RabbitJson.ConvertJson<TaskInfo[]>(json);
                if (action != null)
                    action(infos);
            });
        }

        /// <summary>
        /// 得到当前账号的任务
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="action"></param>
        public void GetUserTaskInfo(int uid, UnityAction<TaskInfo[]> action)
        {
            WebGet(BralaDor.Config.config.GetServerUrl("getusertaskinfo-{0}", uid), (data) =>
            {
                // This route's reply is parsed directly, without the quoted-array rewrite used by
                // GetUserTask.
                TaskInfo[] infos = BralaDor.RabbitJson.ConvertJson<TaskInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }
        /// <summary>
        /// 用于获得成绩单
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="action"></param>
        public void GetUserTaskData(int uid, UnityAction<TaskInfo[]> action)
        {
            // Returns the TaskInfo entries for one user's transcript.
            WebGet(BralaDor.Config.config.GetServerUrl("getusertaskdata-{0}", uid), (data) =>
            {
                TaskInfo[] infos = BralaDor.RabbitJson.ConvertJson<TaskInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }


        public void GetUserTaskData(int uid, int taskid, UnityAction<TaskInfo[]> action)
        {
            // This overload narrows the transcript to one task by adding the task id after a
            // slash.
            WebGet(BralaDor.Config.config.GetServerUrl("getusertaskdata-{0}/{1}", uid, taskid), (data) =>
            {
                TaskInfo[] infos = BralaDor.RabbitJson.ConvertJson<TaskInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }

        public void GetStudentTaskBySearch(int uid, string search, UnityAction<TaskInfo[]> action)
        {
            // The user id and the search text go into the path. The reply is TaskInfo entries.
            WebGet(BralaDor.Config.config.GetServerUrl("usertasksearch/{0}/{1}", uid, search), (data) =>
            {
                TaskInfo[] infos = BralaDor.RabbitJson.ConvertJson<TaskInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }

        public void GetTeacherTaskBySearch(int tid, string search, UnityAction<TaskInfo[]> action)
        {
            // This matches GetStudentTaskBySearch, but for a teacher id.
            WebGet(BralaDor.Config.config.GetServerUrl("teachertasksearch/{0}/{1}", tid, search), (data) =>
            {
                TaskInfo[] infos = BralaDor.RabbitJson.ConvertJson<TaskInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }

        /// <summary>
        /// 筛选出任务中的年级
        /// </summary>
        /// <param name="type"></param>
        /// <param name="tid"></param>
        /// <param name="action"></param>
        public void GetTaskFilterGrade(IdentityType type, int tid, UnityAction<GradeInfo[]> action)
        {
            // TypeToInt turns the identity into 0, 1 or 2 before it goes into the path. The other
            // three filter routes below do the same.
            WebGet(BralaDor.Config.config.GetServerUrl("gettaskfiltergrade/{0}/{1}", TypeToInt(type), tid), (data) =>
            {
                GradeInfo[] infos = BralaDor.RabbitJson.ConvertJson<GradeInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }

        /// <summary>
        /// 筛选出任务中的班级
        /// </summary>
        /// <param name="type"></param>
        /// <param name="tid"></param>
        /// <param name="action"></param>
        public void GetTaskFilterClass(IdentityType type, int tid, UnityAction<ClassInfo[]> action)
        {
            // Same identity mapping as GetTaskFilterGrade. The reply is the classes that appear in
            // the tasks.
            WebGet(BralaDor.Config.config.GetServerUrl("gettaskfilterclass/{0}/{1}", TypeToInt(type), tid), (data) =>
            {
                ClassInfo[] infos = BralaDor.RabbitJson.ConvertJson<ClassInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }

        /// <summary>
        /// 筛选出任务中的专业
        /// </summary>
        /// <param name="type"></param>
        /// <param name="tid"></param>
        /// <param name="action"></param>
        public void GetTaskFilterMajor(IdentityType type, int tid, UnityAction<MajorInfo[]> action)
        {
            // Same identity mapping. The reply is the majors that appear in the tasks.
            WebGet(BralaDor.Config.config.GetServerUrl("gettaskfiltermajor/{0}/{1}", TypeToInt(type), tid), (data) =>
            {
                MajorInfo[] infos = BralaDor.RabbitJson.ConvertJson<MajorInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }

        /// <summary>
        /// 筛选出任务中的课程
        /// </summary>
        /// <param name="type"></param>
        /// <param name="tid"></param>
        /// <param name="action"></param>
        public void GetTaskFilterCourse(IdentityType type, int tid, UnityAction<CourseInfo[]> action)
        {
            // Same identity mapping. The reply is the courses that appear in the tasks.
            WebGet(BralaDor.Config.config.GetServerUrl("gettaskfiltercourse/{0}/{1}", TypeToInt(type), tid), (data) =>
            {
                CourseInfo[] infos = BralaDor.RabbitJson.ConvertJson<CourseInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }

        /// <summary>
        /// 获得任务筛选
        /// </summary>
        /// <param name="info"></param>
        /// <param name="action"></param>
        public void GetTaskFilterSearch(QuiryTaskInfo info, UnityAction<TaskInfo[]> action)
        {
            // MakeQuiryInfo builds the form, so only the filters that are set are posted, and uid
            // is always posted.
            WebPost(BralaDor.Config.config.GetServerUrl("gettaskfiltersearch"), MakeQuiryInfo(info), (data) =>
            {
                TaskInfo[] infos = BralaDor.RabbitJson.ConvertJson<TaskInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }


        /// <summary>
        /// 开始知识竞赛 把任务添加给当前同学，会涉及到客户端后台检测间隔
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="taskid"></param>
        /// <param name="action"></param>
        public void AddUserMatchTask(int uid, int taskid, UnityAction<ResultData> action)
        {
            // Like other state-changing GETs here, this passes no error or change callback and
            // sets the final flag to false.
            WebGet(BralaDor.Config.config.GetServerUrl("addusermatchtask/{0}/{1}", uid, taskid), (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            }, null, null, false);
        }

        /// <summary>
        ///  查询有没有开始的练习，用于客户端后台检测
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="taskid"></param>
        /// <param name="action"></param>
        public void CheckUserMatchTask(int uid, int taskid, UnityAction<ResultData> action)
        {
            // This uses the default trailing arguments, unlike AddUserMatchTask, which sets the
            // final flag to false.
            WebGet(BralaDor.Config.config.GetServerUrl("checkusermatchtask/{0}/{1}", uid, taskid), (data) =>
             {
                 ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                 if (action != null)
                     action(result);
             });
        }

        /// <summary>
        /// 获得竞赛信息
        /// </summary>
        /// <param name="action"></param>
        public void GetMatchInfo(UnityAction<MatchInfo[]> action)
        {
            WebGet(BralaDor.Config.config.GetServerUrl("getmatchinfo"), (data) =>
            {
                // Returns every competition as MatchInfo entries.
                MatchInfo[] infos = BralaDor.RabbitJson.ConvertJson<MatchInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }

        /// <summary>
        /// 通过节数ID获得节数里面的任务ID
        /// </summary>
        /// <param name="matchid"></param>
        /// <param name="action"></param>
        public void GetMatchTaskID(int matchid, UnityAction<TaskInfo[]> action)
        {
            WebGet(BralaDor.Config.config.GetServerUrl("getmatchtaskid/{0}", matchid), (data) =>
            {
                // The reply is TaskInfo entries that carry the task ids belonging to the match.
                TaskInfo[] infos = BralaDor.RabbitJson.ConvertJson<TaskInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }
        /// <summary>
        /// 记录知识竞赛的成绩
        /// </summary>
        /// <param name="info"></param>
        /// <param name="action"></param>
        public void SetMatchTaskResult(MatchScoreInfo info, UnityAction<ResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // The score record is serialized with an explicit type argument into the "json" field.
            collection["json"] = BralaDor.RabbitJson.ToJson<MatchScoreInfo>(info);
            WebPost(BralaDor.Config.config.GetServerUrl("setmatchtaskresult"), collection, (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            });
        }

        /// <summary>
        /// 显示竞赛排名
        /// </summary>
        /// <param name="matchid"></param>
        /// <param name="taskid"></param>
        /// <param name="action"></param>
        public void ShowMatchRank(int matchid, int taskid, UnityAction<MatchRankInfo[]> action)
        {
            // The match and the task both go into the path. The reply is MatchRankInfo entries.
            WebGet(BralaDor.Config.config.GetServerUrl("showmatchrank/{0}/{1}", matchid, taskid), (data) =>
            {
                MatchRankInfo[] infos = BralaDor.RabbitJson.ConvertJson<MatchRankInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }

        /// <summary>
        /// 查找全部用户班级分组
        /// </summary>
        /// <param name="action"></param>
        public void GetAllGroups(UnityAction<GroupInfo[]> action)
        {
            WebGet(BralaDor.Config.config.GetServerUrl("getallgroups"), (data) =>
            {
                // No parameters. Returns every GroupInfo the server lists.
                GroupInfo[] infos = BralaDor.RabbitJson.ConvertJson<GroupInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }
        /// <summary>
        /// 得到某个班级的全部成员
        /// </summary>
        /// <param name="action"></param>
        public void GetAllStudent(UnityAction<MatchUserInfo[]> action)
        {
            WebGet(BralaDor.Config.config.GetServerUrl("getallstudent"), (data) =>
            {
                // The route takes no class id, so what comes back is whatever the server returns
                // for this fixed route.
                MatchUserInfo[] infos = BralaDor.RabbitJson.ConvertJson<MatchUserInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }
        /// <summary>
        /// 获得竞赛列表
        /// </summary>
        /// <param name="action"></param>
        public void GetMatchBlock(int matchid, UnityAction<MatchBlockInfo[]> action)
        {
            WebGet(BralaDor.Config.config.GetServerUrl("getblock/{0}", matchid), (data) =>
            {
                // matchid selects the blocks. The reply is MatchBlockInfo entries.
                MatchBlockInfo[] infos = BralaDor.RabbitJson.ConvertJson<MatchBlockInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }
        public void GetBlockUser(int uid, UnityAction<ResultData> action)
        {
            // The user id goes into a route under the lorelib prefix. The reply is a ResultData.
            WebGet(BralaDor.Config.config.GetServerUrl("lorelib/getblockuser/{0}", uid), (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            });
        }
        /// <summary>
        /// 上传APK
        /// </summary>
        /// <param name="path"></param>
        /// <param name="result"></param>
        public void UploadFile(string path, UnityAction<FileResultData> result, bool isApk = false)
        {
            // The form is filled in two stages: the name and type fields now, and the content
            // fields after the hash check returns.
            WWWForm form = new WWWForm();
            // Only the file name is sent, never the local folder path.
            form.AddField("filename", Path.GetFileName(path));
            // The filetype field is added only for APK uploads; other files carry no type field.
            if (isApk)
                form.AddField("filetype", ".apk");

            // The hash check runs first, and the rest of the form is completed inside its
            // callback, so the upload starts only after the server has answered that check.
            CheckFileMD5(path, (data) =>
            {
                Debug.LogError("CheckFileMD5!");
                // Any json value other than the literal text Null is taken as the id of a file the
                // server already holds. In that case only the id and type "have" are sent and the
                // file is not read from disk.
                if (data.json != "Null")
                {
                    form.AddField("fileid", data.json);
                    form.AddField("type", "have");
                    Debug.LogError("File Exist!");
                }
                else
                {
                    // When the server does not hold the file, the whole file is read into memory
                    // and attached as "file", with type "nohave".
                    form.AddBinaryData("file", File.ReadAllBytes(path));
                    form.AddField("type", "nohave");
                    Debug.LogError("File Not Exist,Add File!");
                }

                // The upload goes to the upload-file base address and not the regular server
                // route.
                WebUpload(BralaDor.Config.config.GetUploadFileUrl("uploadfile"), (form), (json) =>
                {
                    Debug.LogError(json);
                    FileResultData resultData = BralaDor.RabbitJson.ConvertJson<FileResultData>(json);
                    if (result != null)
                        result(resultData);
                });
            });

        }

        /// <summary>
        /// Hashes a local file and asks the server whether it already holds that content.
        /// UploadFile uses this to decide whether to send the bytes.
        /// </summary>
        void CheckFileMD5(string path, UnityAction<ResultData> result)
        {
            // The hash is computed from the file contents on the calling thread and returned
            // directly, before the request goes out.
            string md5 = BralaDor.RegexUtility.MD5File32(path);
            // The hash is the only path argument, and the final flag is true here.
            WebGet(BralaDor.Config.config.GetServerUrl("checkmd5/{0}", md5), (data) =>
            {
                ResultData resultData = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (result != null)
                    result(resultData);
            }, null,null, true);
        }
        #endregion

        /// <summary>
        /// 查询转化服务器需要的内容
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        NameValueCollection MakeQuiryInfo(QuiryTaskInfo info)
        {
            NameValueCollection collection = new NameValueCollection();
            // uid is always set, even when empty. Every other filter is added only when its string
            // is non-empty, so a missing key means that filter is not applied.
            collection["uid"] = info.uid;
            if (!string.IsNullOrEmpty(info.gid))
                collection["gradeid"] = info.gid;
            if (!string.IsNullOrEmpty(info.cids))
                collection["classids"] = info.cids;
            if (!string.IsNullOrEmpty(info.mids))
                collection["majorids"] = info.mids;
            if (!string.IsNullOrEmpty(info.coids))
                collection["courseids"] = info.coids;
            if (!string.IsNullOrEmpty(info.endtime))
                collection["endtime"] = info.endtime;
            if (!string.IsNullOrEmpty(info.starttime))
                collection["starttime"] = info.starttime;
            if (!string.IsNullOrEmpty(info.tasktypes))
                collection["tasktypes"] = info.tasktypes;

            // The identity is sent as text: Visitor gives "0", Student "1" and Teacher "2".
            switch (info.type)
            {
                case IdentityType.Visitor:
                    collection["type"] = "0";
                    break;
                case IdentityType.Student:
                    collection["type"] = "1";
                    break;
                case IdentityType.Teacher:
                    collection["type"] = "2";
                    break;
                // Any other identity leaves the type key out of the form entirely, unlike
                // TypeToInt, which falls back to 0.
                default:
                    break;
            }
            return collection;
        }

        /// <summary>
        /// Maps an identity to the number used in filter routes: Visitor 0, Student 1, Teacher 2.
        /// </summary>
        int TypeToInt(IdentityType type)
        {
            switch (type)
            {
                case IdentityType.Visitor:
                    return 0;
                case IdentityType.Student:
                    return 1;
                case IdentityType.Teacher:
                    return 2;
                // Any other identity is sent as 0, the same number as Visitor.
                default:
                    return 0;
            }
        }

        public void GetUserinfo(int uid, UnityAction<UserInfo> action)
        {
            // Returns a single UserInfo for the id, parsed from the reply.
            WebGet(BralaDor.Config.config.GetServerUrl("userinfo/{0}", uid), (data) =>
            {
                UserInfo user = BralaDor.RabbitJson.ConvertJson<UserInfo>(data);
                if (action != null)
                    action(user);
            });
        }

        public void GetNotTaskFilterTime(int tid, UnityAction<MessageInfo[]> action)
        {
            WebGet(BralaDor.Config.config.GetServerUrl("getnottaskfiltercourse-{0}", tid), (data) =>
            {
                // The reply is parsed as MessageInfo entries.
                MessageInfo[] courses = BralaDor.RabbitJson.ConvertJson<MessageInfo[]>(data);
                if (action != null)
                    action(courses);
            });
        }


        public void GetNotTaskFilterCourse(int tid, UnityAction<CourseInfo[]> action)
        {
            WebGet(BralaDor.Config.config.GetServerUrl("getnottaskfiltercourse-{0}", tid), (data) =>
            {
                // Returns the courses of tasks that are not yet done, parsed as CourseInfo
                // entries.
                CourseInfo[] courses = BralaDor.RabbitJson.ConvertJson<CourseInfo[]>(data);
                if (action != null)
                    action(courses);
            });
        }

        public void GetNotTaskFilterSearch(QuiryTaskInfo info, UnityAction<TaskInfo[]> action)
        {
            // Uses the narrower MakeNotQuiryInfo form, so only the uid, course, time and task-type
            // filters are sent.
            WebPost(BralaDor.Config.config.GetServerUrl("getnottaskfiltersearch"), MakeNotQuiryInfo(info), (data) =>
            {
                TaskInfo[] infos = BralaDor.RabbitJson.ConvertJson<TaskInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }


        /// <summary>
        /// 文章库增加文章
        /// </summary>
        /// <param name="SchoolID"></param>
        /// <param name="LoreID"></param>
        /// <param name="action"></param>
        public void AddSchoolLorePoint(int SchoolID, int LoreID, UnityAction<ResultData> action)
        {
            // Adds an article to a school library through a GET, with the final flag set to false
            // as in the other state-changing GETs.
            WebGet(BralaDor.Config.config.GetServerUrl("addschoollore/{0}/{1}", SchoolID, LoreID), (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            }, null, null, false);
        }
        /// <summary>
        /// 更新APK
        /// </summary>
        /// <param name="info"></param>
        /// <param name="action"></param>
        public void UpdateAPK(VersionInfo info, UnityAction<FileResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // The VersionInfo is serialized whole. The reply is parsed as a FileResultData and not
            // a plain ResultData.
            collection["json"] = BralaDor.RabbitJson.ToJson(info);
            WebPost(BralaDor.Config.config.GetServerUrl("updateapk"), collection, (json) =>
            {
                FileResultData result = BralaDor.RabbitJson.ConvertJson<FileResultData>(json);
                if (action != null)
                    action(result);
            });
        }
        /// <summary>
        /// 获得sql记录的APK版本信息
        /// </summary>
        /// <param name="action"></param>
        /// <param name="errorBack"></param>
        public void GetAllAPKInfo(UnityAction<VersionInfo[]> action, UnityAction<string> errorBack = null)
        {
            // The error callback is wrapped so a null errorBack is skipped, and the final flag is
            // true.
            WebGet(BralaDor.Config.config.GetServerUrl("getapk"), (json) =>
               {
                   VersionInfo[] infos = BralaDor.RabbitJson.ConvertJson<VersionInfo[]>(json);
                   if (action != null)
                       action(infos);
               }, (error) =>
               {
                   if (errorBack != null)
                       errorBack(error);
               }, null, true);
        }

        /// <summary>
        /// 查询待办转化服务器需要的内容
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        NameValueCollection MakeNotQuiryInfo(QuiryTaskInfo info)
        {
            // Only uid, course ids, start and end time and task types are carried. The grade,
            // class, major and identity-type parts of the QuiryTaskInfo are not used by this
            // route.
            NameValueCollection collection = new NameValueCollection();
            collection["uid"] = info.uid;
            if (!string.IsNullOrEmpty(info.coids))
                collection["courseids"] = info.coids;
            if (!string.IsNullOrEmpty(info.endtime))
                collection["endtime"] = info.endtime;
            if (!string.IsNullOrEmpty(info.starttime))
                collection["starttime"] = info.starttime;
            if (!string.IsNullOrEmpty(info.tasktypes))
                collection["tasktypes"] = info.tasktypes;
            return collection;
        }

        /// <summary>
        /// 上传资源的二维码链接
        /// </summary>
        /// <param name="info"></param>
        /// <param name="action"></param>
        public void SetLoreQRCode(LoreUrl[] info, UnityEngine.Events.UnityAction<ResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // The whole array of LoreUrl entries goes into one "json" field, and it is logged
            // before the POST.
            collection["json"] = BralaDor.RabbitJson.ToJson<LoreUrl[]>(info);
            string value = collection["json"];
            Debug.LogError(value);
            WebPost(BralaDor.Config.config.GetServerUrl("setloreqrcode"), collection, (json) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(json);
                if (action != null)
                    action(result);
            });
        }

        /// <summary>
        /// 获取资源的二维码链接
        /// </summary>
        /// <param name="url"></param>
        /// <param name="action"></param>
        public void GetLoreQRCode(string url, UnityEngine.Events.UnityAction<QrResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // The link is posted as a plain form field, and the reply is a QrResultData.
            collection["link"] = url;
            WebPost(BralaDor.Config.config.GetServerUrl("getloreqrcode"), collection, (json) =>
            {
                QrResultData result = BralaDor.RabbitJson.ConvertJson<QrResultData>(json);
                if (action != null)
                    action(result);
            });
        }

        public void AddBlockUser(long phoneNum, string teamName, UnityAction<ResultData> action)
        {
            // The phone number, held as a long, and the team name both go into the path.
            WebGet(BralaDor.Config.config.GetServerUrl("lorelib/addblockuser/{0}/{1}", phoneNum, teamName), (data) =>
               {
                   ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                   if (action != null)
                       action(result);
               },null,null, false);
        }

        public void UploadPics(ShowInfo info, UnityAction<PicsResultData> result)
        {
            // Builds one WWWForm that holds every image plus the user, the text and a count.
            WWWForm wmfm = new WWWForm();
            // Each image gets numbered fields. For two images the form holds Filename0, File0,
            // Filename1 and File1.
            for (int i = 0; i < info.ImageInfoList.Count; i++)
            {
                wmfm.AddField("Filename" + i, info.ImageInfoList[i].Filename);
                wmfm.AddBinaryData("File" + i, info.ImageInfoList[i].File);
            }
            // The uid is read from the current user, so a user must be signed in.
            wmfm.AddField("Uid", UserMger.Ins.User.ID);
            wmfm.AddField("Content", info.Content);
            // Filecount tells the server how many numbered file fields to read.
            wmfm.AddField("Filecount", info.ImageInfoList.Count);
            wmfm.AddField("Filecount", info.ImageInfoList.Count);
            wmfm.AddField("Filecount", info.ImageInfoList.Count);

            // The form goes to the upload base address for picture uploads.
            WebUpload(BralaDor.Config.config.GetUploadFileUrl("uploadpics"), (wmfm), (json) =>
            {
                PicsResultData resultData = BralaDor.RabbitJson.ConvertJson<PicsResultData>(json);
                if (result != null)
                    result(resultData);

            });
        }
        /// <summary>
        /// Builds multipart sections from file paths, reading each file into memory before the
        /// upload.
        /// </summary>
        public void UploadPics(int uid, string content, List<string> filesPath, UnityAction<PicsResultData> result)
        {
            bool finished = false;
            List<IMultipartFormSection> lstform = new List<IMultipartFormSection>();
            // With no paths, the flag is set right away so that the follow-up step can still post
            // the Uid and Content sections.
            if (filesPath.Count == 0)
            {
                finished = true;
            }
            for (int i = 0; i < filesPath.Count; i++)
            {
                // The name part of each path is kept, and only the extension may be replaced.
                string name = Path.GetFileNameWithoutExtension(filesPath[i]);
                string ext = Path.GetExtension(filesPath[i]);
                // Any extension other than exactly .png or .jpg becomes .jpg. For example,
                // photo.jpeg is sent as photo.jpg, and because the comparison is case-sensitive,
                // shot.PNG becomes shot.jpg.
                if (ext != ".png" && ext != ".jpg")
                    ext = ".jpg";
                // File.ReadAllBytes throws if a path does not exist, which stops the method before
                // any request.
                lstform.Add(new MultipartFormFileSection(name + ext, File.ReadAllBytes(filesPath[i])));

                // The flag is set after the last file section has been added.
                if (i == filesPath.Count - 1)
                {
                    finished = true;
                }
            }

            // YieldReturn receives the readiness check and the follow-up. The Uid and Content
            // sections are appended only in the follow-up, after every file section.
            BralaDor.RabbitUtility.YieldReturn(() =>
            {
                return finished;
            }, () =>
            {
                lstform.Add(new MultipartFormDataSection("Uid", uid.ToString()));
                // Content is added only when it is non-null, so an empty string is still sent but
                // null is left out.
                if (content != null)
                    lstform.Add(new MultipartFormDataSection("Content", content));

                // The multipart list goes to the same picture upload address as the ShowInfo
                // overload.
                WebUpload(BralaDor.Config.config.GetUploadFileUrl("uploadpics"), lstform, (json) =>
                {
                    PicsResultData resultData = BralaDor.RabbitJson.ConvertJson<PicsResultData>(json);
                    if (result != null)
                        result(resultData);

                });
            });
        }

        /// <summary>
        /// This overload takes bytes already in memory, named by the parallel md5s list instead of
        /// file paths.
        /// </summary>
        public void UploadPics(int uid, string content, List<string> md5s, List<byte[]> byteList, UnityAction<PicsResultData> result)
        {
            bool finished = false;
            List<IMultipartFormSection> lstform = new List<IMultipartFormSection>();
            if (byteList.Count == 0)
            {
                finished = true;
            }
            for (int i = 0; i < byteList.Count; i++)
            {
                // md5s is indexed in step with byteList, so it needs at least as many entries.
                // Every name gets a .jpg suffix whatever the real format.
                string name = md5s[i] + ".jpg";
                lstform.Add(new MultipartFormFileSection(name, byteList[i]));

                if (i == byteList.Count - 1)
                {
                    finished = true;
                }
            }

            BralaDor.RabbitUtility.YieldReturn(() =>
            {
                return finished;
            }, () =>
            {
                // As in the path overload, the uid and optional content follow all file sections.
                lstform.Add(new MultipartFormDataSection("Uid", uid.ToString()));
                if (content != null)
                    lstform.Add(new MultipartFormDataSection("Content", content));
                WebUpload(BralaDor.Config.config.GetUploadFileUrl("uploadpics"), lstform, (json) =>
                {
                    PicsResultData resultData = BralaDor.RabbitJson.ConvertJson<PicsResultData>(json);
                    if (result != null)
                        result(resultData);
                });
            });
        }

        public void GetArticleLore(UnityAction<int[]> action)
        {
            // The LoreSource reply is reduced to its lore ids before the caller sees it.
            WebGet(BralaDor.Config.config.GetServerUrl("getarticlelore"), (data) =>
             {
                 LoreSource[] loresources = BralaDor.RabbitJson.ConvertJson<LoreSource[]>(data);
                 if (action != null)
                     action(GetLoreIDs(loresources));
             });
        }

        /// <summary>
        /// Collects the LoreID of each record in array order, keeping duplicates. An empty array
        /// gives an empty result, and a null array makes the foreach throw NullReferenceException.
        /// </summary>
        int[] GetLoreIDs(LoreSource[] datas)
        {
            List<int> ids = new List<int>();
            foreach (var item in datas)
            {
                ids.Add(item.LoreID);
            }
            return ids.ToArray();
        }

        public void GetBanner(UnityAction<BannerInfo[]> action)
        {
            // This request uses a fixed absolute address and not one built from Config, so
            // changing the configured server does not affect it.
            WebGet("http://banner.example:8280/platform1.1/APPINDEX_HOMESET/APP_BANNER", (data) =>
            {
                BannerInfo[] banners = BralaDor.RabbitJson.ConvertJson<BannerInfo[]>(data);
                if (action != null)
                    action(banners);
            });
        }

        public void GetMatchdeSign(int type, int userId, int orderby, int page, UnityAction<ProducItemInfos> action)
        {
            // The type, user, sort order and page fill the four path slots in that order. The
            // reply is one ProducItemInfos page.
            WebGet(BralaDor.Config.config.GetServerUrl("getmatchdesign/{0}/{1}/{2}/{3}", type, userId, orderby, page), (data) =>
              {
                  ProducItemInfos info = BralaDor.RabbitJson.ConvertJson<ProducItemInfos>(data);
                  if (action != null)
                      action(info);
              });

        }

        public void GiveDynamicInfo(DynamicInfo info, UnityAction<ResultData> result = null)
        {

            NameValueCollection collection = new NameValueCollection();
            // The DynamicInfo is serialized into "json". The result callback is optional and
            // defaults to null.
            collection["json"] = BralaDor.RabbitJson.ToJson<DynamicInfo>(info);
            WebPost(BralaDor.Config.config.GetServerUrl("givegood"), collection, (data) =>
             {
                 ResultData resultData = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                 if (result != null)
                     result(resultData);
             });
        }

        public void GiveAttentionInfo(int userId, int uid, UnityAction<ResultData> result)
        {
            // userId comes before uid in the route, matching the parameter order.
            WebGet(BralaDor.Config.config.GetServerUrl("lorelib/fansattention/{0}/{1}", userId, uid), (data) =>
             {
                 ResultData resultData = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                 if (result != null)
                     result(resultData);
             });
        }

        public void GetAttentionDynamicData(int uid, int page, UnityAction<ProducItemInfos> action)
        {
            // The uid and the page go into the path. The reply is one ProducItemInfos page of
            // followed items.
            WebGet(BralaDor.Config.config.GetServerUrl("getfollowdesign/{0}/{1}", uid, page)
                        , (json) =>
                        {
                            ProducItemInfos result = BralaDor.RabbitJson.ConvertJson<ProducItemInfos>(json);
                            if (action != null)
                                action(result);
                        });
        }

        public void GiveDynamicCommentInfo(DynamicCommentInfo info, UnityAction<DynamicCommentInfo> result)
        {
            NameValueCollection collection = new NameValueCollection();
            collection["json"] = BralaDor.RabbitJson.ToJson<DynamicCommentInfo>(info);
            // The reply is parsed back into a DynamicCommentInfo, the same type that was posted,
            // so the caller gets the stored comment.
            WebPost(BralaDor.Config.config.GetServerUrl("givecomment"), collection, (data) =>
            {
                DynamicCommentInfo resultData = BralaDor.RabbitJson.ConvertJson<DynamicCommentInfo>(data);
                if (result != null)
                    result(resultData);
            });
        }

        /// <summary>
        /// 获得第一层对设计的评论
        /// </summary>
        /// <param name="id"></param>
        /// <param name="result"></param>
        public void GetDynamicComment(int id, int page, UnityAction<CommentInfos> result)
        {
            // The design id and the page select one page of first-level comments.
            WebGet(BralaDor.Config.config.GetServerUrl("getmatchcomment/{0}/{1}", id, page), (data) =>
            {
                CommentInfos resultData = BralaDor.RabbitJson.ConvertJson<CommentInfos>(data);
                if (result != null)
                    result(resultData);
            });
        }

        /// <summary>
        /// 获得第二层评论
        /// </summary>
        /// <param name="Did"></param>
        /// <param name="parentId"></param>
        /// <param name="result"></param>
        public void GetDynamicComment2(int Did, int parentId, int page, UnityAction<CommentInfos> result)
        {
            // The design id, the parent comment and the page select one page of replies.
            WebGet(BralaDor.Config.config.GetServerUrl("getmatchsecondcomment/{0}/{1}/{2}", Did, parentId, page), (data) =>
             {
                 CommentInfos resultData = BralaDor.RabbitJson.ConvertJson<CommentInfos>(data);
                 if (result != null)
                     result(resultData);
             });
        }

        public void GetMatchArticle(int uid, string type, int page, UnityAction<MatchArticleInfos> action, int blockid = 0, int province = 1)
        {
            // The route order is uid, type, blockid, province, page, which differs from the
            // parameter order. blockid defaults to 0 and province to 1.
            WebGet(BralaDor.Config.config.GetServerUrl("getmatcharticle/{0}/{1}/{2}/{3}/{4}", uid, type, blockid, province, page), (data) =>
            {
                MatchArticleInfos infos = BralaDor.RabbitJson.ConvertJson<MatchArticleInfos>(data);
                if (action != null)
                    action(infos);
            });
        }

        public void GetMatchArticleBlock(UnityAction<ArticleBlockInfo[]> action)
        {
            // No parameters. Returns every ArticleBlockInfo.
            WebGet(BralaDor.Config.config.GetServerUrl("getmatchblock"), (data) =>
            {
                ArticleBlockInfo[] infos = BralaDor.RabbitJson.ConvertJson<ArticleBlockInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }

        public void GiveArticleGood(int artid, UnityAction<ResultData> action)
        {
            // The route name ends in "givegoods" for articles; comment likes use "givegood" in
            // GiveArtCommentGood.
            WebGet(BralaDor.Config.config.GetServerUrl("lorelib/givegoods/{0}", artid), (data) =>
               {
                   ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                   if (action != null)
                       action(result);
               });
        }

        public void GiveArticleShare(int uid, int artid, UnityAction<ResultData> action)
        {
            // The uid and the article id both go into the share route.
            WebGet(BralaDor.Config.config.GetServerUrl("lorelib/transmitart/{0}/{1}", uid, artid), (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            });
        }


        public void GiveArtCommentGood(int cid, UnityAction<ResultData> action)
        {
            // Likes a comment by its id through the singular "givegood" route.
            WebGet(BralaDor.Config.config.GetServerUrl("lorelib/givegood/{0}", cid), (data) =>
               {
                   ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                   if (action != null)
                       action(result);
               });
        }

        public void GetArticleComment(int artId, int type, int page, UnityAction<ArticleCommentInfos> action)
        {
            WebGet(BralaDor.Config.config.GetServerUrl("lorelib/getcomment/{0}/{1}/{2}?page={3}", artId, type, page, page), (data) =>
              {
                  ArticleCommentInfos result = BralaDor.RabbitJson.ConvertJson<ArticleCommentInfos>(data);
                  if (action != null)
                      action(result);
              });
        }
        public void GetArticleComment2(int cid, int page, UnityAction<ArticleCommentInfos> action)
        {
            // The comment id and the page select one page of replies as ArticleCommentInfos.
            WebGet(BralaDor.Config.config.GetServerUrl("lorelib/getsecondcomment/{0}/{1}", cid, page), (data) =>
               {
                   ArticleCommentInfos result = BralaDor.RabbitJson.ConvertJson<ArticleCommentInfos>(data);
                   if (action != null)
                       action(result);
               });
        }

        public void GiveArticleComment(int parentID, int artID, string content, UnityAction<ArticleCommentInfo> result)
        {
            NameValueCollection collection = new NameValueCollection();
            // The parent id, article id and content go as three plain fields. The reply is the
            // stored ArticleCommentInfo.
            collection["ParentId"] = parentID.ToString();
            collection["ArtID"] = artID.ToString();
            collection["Content"] = (content);
            WebPost(BralaDor.Config.config.GetServerUrl("lorelib/addartcomment"), (collection), (data) =>
            {
                ArticleCommentInfo resultData = BralaDor.RabbitJson.ConvertJson<ArticleCommentInfo>(data);
                if (result != null)
                    result(resultData);

            });
        }
        public void DeleArticleComment(int cid, UnityAction<ResultData> action)
        {
            // Deletes a comment through a GET, with the final flag set to false.
            WebGet(BralaDor.Config.config.GetServerUrl("lorelib/deleteartcomment/{0}", cid), (data) =>
                {

                    ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                    if (action != null)
                        action(result);
                },null,null, false);
        }
        public void AddClassChat(int classid, string content, UnityAction<ClassChatInfo> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // The class id and the message text go as form fields. The reply is the stored
            // ClassChatInfo.
            collection["classid"] = classid.ToString();
            collection["content"] = content;
            WebPost(BralaDor.Config.config.GetServerUrl("addclasschat"), collection, (data) =>
              {
                  ClassChatInfo result = BralaDor.RabbitJson.ConvertJson<ClassChatInfo>(data);
                  if (action != null)
                      action(result);
              });
        }

        public void GetClassChat(int classId, int page, UnityAction<ClassChatInfos> action)
        {
            // The class id and the page select one page of chat history.
            WebGet(BralaDor.Config.config.GetServerUrl("getclasschat/{0}/{1}", classId, page), (data) =>
           {
               ClassChatInfos info = BralaDor.RabbitJson.ConvertJson<ClassChatInfos>(data);
               if (action != null)
                   action(info);
           });
        }

        public void GetDuringClassChat(int classid, string time, UnityAction<ClassChatInfo[]> action)
        {
            // The time text is used exactly as given as the last path segment, so its format must
            // match what the server expects.
            WebGet(BralaDor.Config.config.GetServerUrl("getduringchat/{0}/{1}", classid, time), (data) =>
              {
                  ClassChatInfo[] infos = BralaDor.RabbitJson.ConvertJson<ClassChatInfo[]>(data);
                  if (action != null)
                      action(infos);
              });
        }

        public void AddEachChat(int otherUid, string content, UnityAction<EachChatInfo> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // Only the other user's id is posted; the sender is not included in this form.
            collection["otheruid"] = otherUid.ToString();
            collection["content"] = content;
            WebPost(BralaDor.Config.config.GetServerUrl("addeachchat"), collection, (data) =>
            {
                EachChatInfo result = BralaDor.RabbitJson.ConvertJson<EachChatInfo>(data);
                if (action != null)
                    action(result);
            });


        }

        public void GetEachChat(int uid, int otheruid, int page, UnityAction<EachChatInfos> action)
        {
            // The uid, the other user's id and the page select one page of the conversation.
            WebGet(BralaDor.Config.config.GetServerUrl("geteachchat/{0}/{1}/{2}", uid, otheruid, page), (data) =>
              {
                  EachChatInfos result = BralaDor.RabbitJson.ConvertJson<EachChatInfos>(data);
                  if (action != null)
                      action(result);
              });
        }
        public void GetDuringEachChat(int uid, int otheruid, string time, UnityAction<EachChatInfo[]> action)
        {
            // Like GetDuringClassChat, the time text is inserted as given for a two-person
            // conversation.
            WebGet(BralaDor.Config.config.GetServerUrl("getduringeachchat/{0}/{1}/{2}", uid, otheruid, time), (data) =>
              {
                  EachChatInfo[] infos = BralaDor.RabbitJson.ConvertJson<EachChatInfo[]>(data);
                  if (action != null)
                      action(infos);
              });
        }

        public void GetSchoolCourse(int sid, UnityAction<ResultData> action)
        {
            // The school id goes into a route under the resource prefix. The reply is a
            // ResultData.
            WebGet(BralaDor.Config.config.GetServerUrl("resource/schoolcourse/{0}", sid), (data) =>
            {
                ResultData info = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(info);
            });
        }
        /// <summary>
        /// 获得个性化课程
        /// </summary>
        /// <param name="action"></param>
        public void GetIndividualizationCourses(UnityAction<IndiviLevelInfo[]> action)
        {
            // No parameters. Returns every personal course as IndiviLevelInfo entries.
            WebGet(BralaDor.Config.config.GetServerUrl("resource/getcourses"), (data) =>
            {
                IndiviLevelInfo[] infos = BralaDor.RabbitJson.ConvertJson<IndiviLevelInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }
        /// <summary>
        /// 获得个性化章节
        /// </summary>
        /// <param name="action"></param>
        public void GetIndividualizationChapter(int courseid, UnityAction<IndiviChapterInfo[]> action)
        {
            // The course id selects its chapters.
            WebGet(BralaDor.Config.config.GetServerUrl("resource/getchapter/{0}", courseid), (data) =>
            {
                IndiviChapterInfo[] infos = BralaDor.RabbitJson.ConvertJson<IndiviChapterInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }
        /// <summary>
        /// 获得个性化文章
        /// </summary>
        /// <param name="action"></param>
        public void GetIndividualizationLore(int chapterid, UnityAction<IndiviLoreInfo[]> action)
        {
            // The chapter id selects its lore entries.
            WebGet(BralaDor.Config.config.GetServerUrl("resource/getlore/{0}", chapterid), (data) =>
            {
                IndiviLoreInfo[] infos = BralaDor.RabbitJson.ConvertJson<IndiviLoreInfo[]>(data);
                if (action != null)
                    action(infos);
            });
        }
        /// <summary>
        /// 添加课程
        /// </summary>
        /// <param name="couresename"></param>
        /// <param name="headpath"></param>
        /// <param name="action"></param>
        public void AddIndividualizationCourse(string couresename, string headpath, UnityAction<ResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            collection["coursename"] = couresename;
            // fileinfoid is added only when headpath is non-empty, so a course can be created
            // without a head image.
            if (!string.IsNullOrEmpty(headpath))
                collection["fileinfoid"] = headpath;

            WebPost(BralaDor.Config.config.GetServerUrl("resource/addcourse"), collection, (data) =>
            {
                ResultData info = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(info);
            });
        }

        /// <summary>
        /// 添加章节
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="chaptername"></param>
        /// <param name="action"></param>
        public void AddIndividualizationChapter(int cid, string chaptername, UnityAction<ResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // The course id and the chapter name go as two plain fields.
            collection["cid"] = cid.ToString();
            collection["chaptername"] = chaptername;

            WebPost(BralaDor.Config.config.GetServerUrl("resource/addchapter"), collection, (data) =>
            {
                ResultData info = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(info);
            });
        }

        public void AddIndividualizationLore(AddIndiviLoreInfo info, UnityAction<ResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // The whole AddIndiviLoreInfo goes in "json". The reply is a ResultData.
            collection["json"] = BralaDor.RabbitJson.ToJson<AddIndiviLoreInfo>(info);
            WebPost(BralaDor.Config.config.GetServerUrl("resource/addlore"), collection, (data) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(data);
                if (action != null)
                    action(result);
            });
        }


        public void GetModelByID(int id, UnityAction<ModelInfo[]> action, UnityAction<string> errorBack = null)
        {
            string Language = string.Empty;
            // The language segment is fixed to this literal value for every request.
            Language = "rta";
            // The request uses the material base address and not the server one, with a wrapped
            // error callback and the final flag set to true.
            WebGet(BralaDor.Config.config.GetMaterialUrl("getitemmodel/{0}/{1}", id, Language), (datas) =>
             {
                 ModelInfo[] info = BralaDor.RabbitJson.ConvertJson<ModelInfo[]>(datas);
                 if (action != null)
                     action(info);
             }, (error) =>
             {
                 if (errorBack != null)
                     errorBack(error);
             }, null, true);
        }

        public void GetCourseMenu(UnityAction<CourseMenuInfo[]> action)
        {

            // The course menu comes from a fixed route with no parameters.
            WebGet(BralaDor.Config.config.GetServerUrl("taskbook/training"), (data) =>
             {
                 CourseMenuInfo[] infos = BralaDor.RabbitJson.ConvertJson<CourseMenuInfo[]>(data);
                 if (action != null)
                     action(infos);
             },null,null, false);
        }

        /// <summary>
        /// 获取目录
        /// </summary>
        /// <param name="action"></param>
        public void GetLoreMenu(int courseid, bool old, UnityAction<LoreMenuInfo[]> action)
        {
            string cataType = string.Empty;
            // old selects the "nul" segment and anything else the "my" segment.
            if (old)
                cataType = "nul";
            else
                cataType = "my";
            // The current user's id is read from UserMger.Ins and placed first in the path, so a
            // signed-in user is required.
            WebGet(BralaDor.Config.config.GetServerUrl("lessonpre/getusercata/{0}/{1}/{2}", UserMger.Ins.User.ID, courseid, cataType), (data) =>
             {
                 LoreMenuInfo[] infos = BralaDor.RabbitJson.ConvertJson<LoreMenuInfo[]>(data);
                 if (action != null)
                     action(infos);
             },null,null, false);
        }

        public void GetChapter(int courseid, UnityAction<LoreMenuInfo[]> action)
        {
            // The course id selects its chapters as LoreMenuInfo entries.
            WebGet(BralaDor.Config.config.GetServerUrl("lessonpre/getchapter/{0}", courseid), (data) =>
             {
                 LoreMenuInfo[] infos = BralaDor.RabbitJson.ConvertJson<LoreMenuInfo[]>(data);
                 if (action != null)
                     action(infos);
             },null,null, false);
        }

        public void GetCourseLore(int courseid, UnityAction<LoreMenuInfo[]> action)
        {
            // Returns the course's lore items in the same LoreMenuInfo form as GetChapter.
            WebGet(BralaDor.Config.config.GetServerUrl("lessonpre/getcourselore/{0}", courseid), (data) =>
            {
                LoreMenuInfo[] infos = BralaDor.RabbitJson.ConvertJson<LoreMenuInfo[]>(data);
                if (action != null)
                    action(infos);
            },null,null, false);
        }

        #region 文章类


        public void GetLoreArticle(int loreid, bool old, UnityAction<ArticleMenuInfo[]> action)
        {
            string type = string.Empty;
            // old maps to "info" and anything else to "dir", and the result becomes the second
            // path segment.
            if (old)
                type = "info";
            else
                type = "dir";
            WebGet(BralaDor.Config.config.GetServerUrl("lessonpre/getlorearticle/{0}/{1}", loreid, type), (data) =>
             {
                 ArticleMenuInfo[] infos = BralaDor.RabbitJson.ConvertJson<ArticleMenuInfo[]>(data);
                 if (action != null)
                     action(infos);
             },null,null, false);
        }

        public void GetLoreArticle(UnityAction<ArticleMenuInfo[]> action)
        {
            // The parameterless overload uses a fixed route and returns ArticleMenuInfo entries.
            WebGet(BralaDor.Config.config.GetServerUrl("lessonpre/getuseropelog/art"), (data) =>
             {
                 ArticleMenuInfo[] infos = BralaDor.RabbitJson.ConvertJson<ArticleMenuInfo[]>(data);
                 if (action != null)
                     action(infos);
             },null,null, false);
        }

        #endregion
        /// <summary>
        /// 教师保存创建任务
        /// </summary>
        /// <param name="task"></param>
        /// <param name="action"></param>
        public void SaveNewTask(NewTaskInfo task, UnityAction<TaskResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // The new task is serialized and logged before the POST, and the reply is a
            // TaskResultData.
            collection["json"] = BralaDor.RabbitJson.ToJson(task);
            Debug.LogError(collection["json"]);
            WebPost(BralaDor.Config.config.GetServerUrl("taskbook/createtask"), collection, (json) =>
             {
                 Debug.LogError(json);
                 TaskResultData result = BralaDor.RabbitJson.ConvertJson<TaskResultData>(json);
                 if (action != null)
                     action(result);
             });
        }

        /// <summary>
        /// 老师发送任务
        /// </summary>
        /// <param name="task"></param>
        /// <param name="users"></param>
        /// <param name="action"></param>
        public void SendNewTask(NewTaskInfo task, List<string> users, UnityAction<ResultData> action)
        {

            NameValueCollection collection = new NameValueCollection();
            // The start time, end time and task id come from the task itself, and the users go as
            // a JSON list in "json".
            collection["startTime"] = task.StartTime;
            collection["endTime"] = task.EndTime;
            collection["taskID"] = task.TaskID.ToString();
            collection["json"] = BralaDor.RabbitJson.ToJson(users);
            // Each outgoing field is logged at error level before posting.
            Debug.LogError(("startTime:" + collection["startTime"]));
            Debug.LogError(("endTime:" + collection["endTime"]));
            Debug.LogError(("taskID:" + collection["taskID"]));
            Debug.LogError(("json:" + collection["json"]));

            WebPost(BralaDor.Config.config.GetServerUrl("taskbook/addusertask"), collection, (json) =>
              {
                  ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(json);
                  if (action != null)
                      action(result);
              });
        }

        /// <summary>
        /// 获得任务数据 seedtask
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="action"></param>
        public void GetTeacherTaskDetails(int taskid, UnityAction<TeacherTaskDetailsInfo> action)
        {
            // The task id selects the detail record, returned as a single TeacherTaskDetailsInfo.
            WebGet(BralaDor.Config.config.GetServerUrl("taskbook/taskdata/{0}", taskid), (data) =>
              {
                  TeacherTaskDetailsInfo result = BralaDor.RabbitJson.ConvertJson<TeacherTaskDetailsInfo>(data);
                  if (action != null)
                      action(result);
              },null,null, false);
        }

        public void GetAssessInfoByCourse(int tid, int courseid, bool old, UnityAction<ArtExamAssess[]> action)
        {
            // Defaults apply to old content: "company" and "info". A new request switches to
            // "mine" and "dir".
            string type = "company";
            string mode = "info";//old
            if (!old)
            {
                type = "mine";//new
                mode = "dir";
            }
            // The route puts mode before type, so the segments read tid, courseid, mode, type.
            WebGet(BralaDor.Config.config.GetServerUrl("exam/getassess/{0}/{1}/{2}/{3}", tid, courseid, mode, type), (json) =>
              {
                  ArtExamAssess[] infos = BralaDor.RabbitJson.ConvertJson<ArtExamAssess[]>(json);
                  if (action != null)
                      action(infos);
              },null,null, false);
        }

        /// <summary>
        /// 获取le资源
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="action"></param>
        public void GetTaskLore(int taskid, UnityAction<ArticleTaskInfo[]> action)
        {
            // This overload takes a task id and returns ArticleTaskInfo entries. The parameterless
            // GetTaskLore returns TaskLore entries.
            WebGet(BralaDor.Config.config.GetServerUrl("taskbook/gettasklore/{0}", taskid), (data) =>
             {
                 ArticleTaskInfo[] infos = BralaDor.RabbitJson.ConvertJson<ArticleTaskInfo[]>(data);
                 if (action != null)
                     action(infos);
             },null,null, false);
        }


        /// <summary>
        /// 获得总权重和总完成度
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="action"></param>
        public void GetTaskAvgcrate(int taskid, UnityAction<TaskAvgcrateInfo> action)
        {
            // Returns a single TaskAvgcrateInfo for the task.
            WebGet(BralaDor.Config.config.GetServerUrl("taskbook/gettaskavgcrate/{0}", taskid), (data) =>
            {
                TaskAvgcrateInfo infos = BralaDor.RabbitJson.ConvertJson<TaskAvgcrateInfo>(data);
                if (action != null)
                    action(infos);
            },null,null, false);

        }
        /// <summary>
        /// 班级学生权重
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="cid"></param>
        public void GetTempUserData(int taskid, int cid, UnityAction<TempUserData[]> action)
        {
            // The task id and the class id select the per-student records.
            WebGet(BralaDor.Config.config.GetServerUrl("taskbook/gettempuserdata/{0}/{1}", taskid, cid), (data) =>
            {
                TempUserData[] infos = BralaDor.RabbitJson.ConvertJson<TempUserData[]>(data);
                if (action != null)
                    action(infos);
            },null,null, false);

        }

        /// <summary>
        /// 获得内容 班级共选择力学
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="action"></param>
        public void GetContentCount(int taskid, UnityAction<ContentCountInfo[]> action)
        {
            // Returns ContentCountInfo entries for the task.
            WebGet(BralaDor.Config.config.GetServerUrl("taskbook/getcontentcount/{0}", taskid), (data) =>
            {
                ContentCountInfo[] infos = BralaDor.RabbitJson.ConvertJson<ContentCountInfo[]>(data);
                if (action != null)
                    action(infos);
            },null,null, false);
        }

        /// <summary>
        /// 任务文章被完成的次数  班级共选择 ok
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="cid"></param>
        public void GetTaskLoreNumber(int taskid, int cid, UnityAction<TempUserData[]> action)
        {
            // Uses the same TempUserData type as GetTempUserData, but a different route.
            WebGet(BralaDor.Config.config.GetServerUrl("taskbook/gettasklorenumber/{0}/{1}", taskid, cid), (data) =>
            {
                TempUserData[] infos = BralaDor.RabbitJson.ConvertJson<TempUserData[]>(data);
                if (action != null)
                    action(infos);
            },null,null, false);
        }
        /// <summary>
        /// 会找10个比自己高or低的人 ok
        /// </summary>
        /// <param name="taskid"></param>
        public void GetTaskStudentRank(int taskid, int uid, int cid, UnityAction<TaskStuInfo[]> action)
        {

            // The route takes task, uid and class in that order.
            WebGet(BralaDor.Config.config.GetServerUrl("taskbook/gettaskstudent/{0}/{1}/{2}", taskid, uid, cid), (data) =>
            {
                TaskStuInfo[] infos = BralaDor.RabbitJson.ConvertJson<TaskStuInfo[]>(data);
                if (action != null)
                    action(infos);
            },null,null, false);
        }

        /// <summary>
        /// 获得自定义资源的完成情况
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="cid"></param>
        /// <param name="action"></param>
        public void GetLoreAvgCrate(int taskid, int cid, int uid, UnityAction<TaskLoreRateInfo[]> action)
        {
            // The order here is taskid, cid, uid; GetUserAvgCrate below uses taskid, uid, cid.
            WebGet(BralaDor.Config.config.GetServerUrl("taskbook/getloreavgcrate/{0}/{1}/{2}", taskid, cid, uid), (data) =>
               {
                   TaskLoreRateInfo[] infos = BralaDor.RabbitJson.ConvertJson<TaskLoreRateInfo[]>(data);
                   if (action != null)
                       action(infos);
               },null,null, false);

        }

        public void GetUserAvgCrate(int taskid, int uid, int cid, UnityAction<TaskRateInfo[]> action)
        {
            // The uid comes before the class id in this route, unlike GetLoreAvgCrate.
            WebGet(BralaDor.Config.config.GetServerUrl("taskbook/getuseravgcrate/{0}/{1}/{2}", taskid, uid, cid), (data) =>
                {
                    TaskRateInfo[] infos = BralaDor.RabbitJson.ConvertJson<TaskRateInfo[]>(data);
                    if (action != null)
                        action(infos);
                },null,null, false);

        }

        /// <summary>
        /// 学生获取任务内容
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="action"></param>
        public void StuTaskData(int taskid, UnityAction<TeacherTaskDetailsInfo> action)
        {
            // The student view returns the same TeacherTaskDetailsInfo type as
            // GetTeacherTaskDetails.
            WebGet(BralaDor.Config.config.GetServerUrl("taskbook/stutaskdata/{0}", taskid), (data) =>
             {
                 TeacherTaskDetailsInfo result = BralaDor.RabbitJson.ConvertJson<TeacherTaskDetailsInfo>(data);
                 if (action != null)
                     action(result);
             },null,null, false);
        }

        /// <summary>
        /// 老师布置的任务文章资料上传学生数据
        /// </summary>
        /// <param name="info"></param>
        /// <param name="action"></param>
        public void SetUserTaskLoreSourceData(ArticleScoreInfo info, UnityAction<ResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // Each ArticleScoreInfo field is posted as its own form field, unlike
            // SetUserTaskAssessData, which posts the same type as one JSON field.
            collection["taskid"] = info.taskid.ToString();
            collection["loreid"] = info.loreid.ToString();
            collection["dir"] = info.dir;
            collection["artid"] = info.artid.ToString();
            collection["kind"] = info.kind;
            collection["md5"] = info.md5;

            // The score, usetime and mode are turned into text with ToString, so the score follows
            // the current culture's number format.
            collection["score"] = info.score.ToString();
            collection["usetime"] = info.usetime.ToString();
            collection["mode"] = info.mode.ToString();
            WebPost(BralaDor.Config.config.GetServerUrl("taskbook/setusertaskloresourcedata"), collection, (json) =>
                {
                    ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(json);
                    if (action != null)
                        action(result);
                });

        }

        public void SetUserTaskAssessData(ArticleScoreInfo info, UnityAction<ResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // The whole ArticleScoreInfo goes in "json" and is logged before the POST.
            collection["json"] = BralaDor.RabbitJson.ToJson(info);
            Debug.LogError(collection["json"]);
            WebPost(BralaDor.Config.config.GetServerUrl("taskbook/setusertaskassessdata"), collection, (json) =>
              {
                  ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(json);
                  if (action != null)
                      action(result);
              });
        }

        public void EditTask(NewTaskInfo info, UnityAction<TaskResultData> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // The edited task is serialized, logged and posted. The reply is logged again before
            // parsing.
            collection["json"] = BralaDor.RabbitJson.ToJson(info);
            Debug.LogError(collection["json"]);
            WebPost(BralaDor.Config.config.GetServerUrl("taskbook/edittask"), collection, (json) =>
              {
                  Debug.LogError("EditTask json:" + json);
                  TaskResultData result = BralaDor.RabbitJson.ConvertJson<TaskResultData>(json);
                  if (action != null)
                      action(result);
              });
        }

        /// <summary>
        /// 修改任务得到原数据
        /// </summary>
        /// <param name="taskid"></param>
        /// <param name="action"></param>
        public void GetTaskData(int taskid, UnityAction<TaskInfo> action)
        {
            // Returns one TaskInfo with the stored data for editing.
            WebGet(BralaDor.Config.config.GetServerUrl("taskbook/gettaskdata/{0}", taskid), (data) =>
               {
                   TaskInfo result = BralaDor.RabbitJson.ConvertJson<TaskInfo>(data);
                   if (action != null)
                       action(result);
               },null,null, false);
        }

        /// <summary>
        /// 获得教师自己定义的任务
        /// </summary>
        /// <param name="action"></param>
        public void GetTeacherTask(string dir, UnityAction<string> action)
        {
            // dir fills the only variable slot in a route whose other segments are fixed, and the
            // reply reaches the caller as raw text.
            WebGet(BralaDor.Config.config.GetServerUrl("taskbook/maintask/0/{0}/0/null/null/null/null", dir), (data) =>
               {
                   if (action != null)
                       action(data);
               },null,null, false);
        }

        /// <summary>
        /// 发送手机验证码
        /// </summary>
        /// <param name="phonenum"></param>
        /// <param name="action"></param>
        public void Sendcode(string phonenum, UnityAction<SMessageInfo> action)
        {
            NameValueCollection collection = new NameValueCollection();
            // Only the phone number is posted. FindPasswordBack uses the same route with an extra
            // type field.
            collection["phone"] = phonenum;
            WebPost(BralaDor.Config.config.GetServerUrl("sendcode"), collection, (json) =>
             {
                 SMessageInfo result = BralaDor.RabbitJson.ConvertJson<SMessageInfo>(json);
                 if (action != null)
                     action(result);
             });
        }

        public void FindPasswordBack(string phonenum, UnityAction<SMessageInfo> action)
        {
            NameValueCollection collection = new NameValueCollection();
            collection["phone"] = phonenum;
            // The "findback" type marks this code request as a password recovery request.
            collection["type"] = "findback";
            WebPost(BralaDor.Config.config.GetServerUrl("sendcode"), collection, (json) =>
                {
                    SMessageInfo result = BralaDor.RabbitJson.ConvertJson<SMessageInfo>(json);
                    if (action != null)
                    {
                        action(result);
                    }
                });
        }

        /// <summary>
        /// 校验手机验证码
        /// </summary>
        /// <param name="phone"></param>
        /// <param name="code"></param>
        /// <param name="action"></param>
        public void CheckCode(string phone, string code, UnityAction<ResultData> action, UnityAction<string> errorBack = null)
        {
            // The phone and the code go into the path. The error callback is wrapped so a null
            // errorBack is skipped, and the final flag is true.
            WebGet(BralaDor.Config.config.GetServerUrl("getcode/{0}/{1}", phone, code), (json) =>
            {
                ResultData result = BralaDor.RabbitJson.ConvertJson<ResultData>(json);
                if (action != null)
                    action(result);
            }, (error) =>
             {
                 if (errorBack != null)
                     errorBack(error);
             }, null, true);
        }
        #endregion
    }
}
