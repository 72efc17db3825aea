/*
 * Hosts an embedded UniWebView inside WebContainer that loads either a server article page or a
 * given URL, and turns messages from the page into app navigation. CreateNewWeb replaces any
 * existing web view and attaches the session cookie only for URLs on the configured server. After
 * each page load it registers the page's Unity hook and the message handler.
 * View_OnMessageReceived routes by substrings of the message path to the model, video, assessment,
 * image and article handlers. Handlers that leave for another view call DestoryWeb first, which
 * sets needReload so that OnEnable rebuilds the page from the static webUrl when the view is
 * enabled again.
 */
using BralaDor;
using UnityEngine;
using UnityEngine.UI;
using EasyAR;
using ObvaZa;
using System.Collections.Generic;

#region ShowWebView
namespace ObvaZa
{
public class ShowWebView : ScrollView, IAutomationField
{
    #region ViewField
    [ViewField]
    RectTransform Viewport;
    [ViewField]
    RectTransform Content;
    [ViewField]
    RectTransform WebContainer;
    [ViewField]
    Animator Fill;
    [ViewField]
    Image ProgressImg;
    #endregion
    /// <summary>
    /// The current web view component. It is null after DestoryWeb until CreateNewWeb, directly or
    /// through Reload, adds a new one.
    /// </summary>
    UniWebView webView;
    HashSet<string> watched = new HashSet<string>();
    SuperWebView web_T;
    MatchArticleInfo article;
    PercentageInfo percentageInfo = new PercentageInfo();
    string[] videos;
    TaskInfo task;
    string url;
    ArticleInfo articleInfo;
    /// <summary>
    /// Static, so it holds the last loaded address shared by all instances; Reload uses it instead
    /// of the instance url.
    /// </summary>
    static string webUrl;
    /// <summary>
    /// Set by DestoryWeb and cleared in OnEnable once the page has been rebuilt.
    /// </summary>
    bool needReload = false;
    public ShowWebView(string name) : base(name)
    {
        TitleName = string.Empty;
        DontCache = true;
    }

    protected override void Initialize(GameObject go)
    {
        base.Initialize(go);
        article = data.GetData<MatchArticleInfo>();
        task = data.GetData<TaskInfo>();
        articleInfo = data.GetData<ArticleInfo>();
        if (article != null)
        {
            TitleName = article.Title;
        }
        else
        {
            TitleName = string.Empty;
        }
    }
    protected override void OnShowed()
    {
        base.OnShowed();
        LoadNormalData();
    }
    public override void LoadNormalData()
    {
        base.LoadNormalData();
        ViewWrapper.LoadingState(true);
        // A MatchArticleInfo takes priority over NormalData; the article page address is the
        // server URL plus the article's ArtID. The loading indicator switched on above is switched
        // off by the OnPageFinished handler in CreateNewWeb.
        if (data.GetData<MatchArticleInfo>() != null)
        {
            CreateNewWeb(Config.config.ServerUrl + "platform/lorelib/article/" + data.GetData<MatchArticleInfo>().ArtID);
        }
        else if (data.GetData<NormalData>() != null)
        {
            CreateNewWeb(data.GetData<NormalData>().url);
        }
        else
        {
            ModalUtility.NormalModal("获取信息错误，打开失败!");
        }

    }
    public override void Back()
    {
        base.Back();
        // Back only hides the web view; the component itself is left in place.
        webView.Hide();
    }
    public void DestoryWeb()
    {
        // The flag is set first so that OnEnable rebuilds the page when the view comes back.
        needReload = true;
        Debug.LogError("DestoryWeb");
        webView.Hide();
        webView.Stop();
        if (webView != null)
        {
            UnityEngine.Object.DestroyImmediate(webView);
        }
        webView = null;
    }
    public void Reload()
    {
        CreateNewWeb(webUrl);
    }
    public UniWebView GetWeb()
    {
        return webView;
    }
    protected override void OnEnable()
    {
        base.OnEnable();
        if (needReload)
        {
            Debug.LogError("ReloadWeb");
            Reload();
            needReload = false;
        }
    }
    void CreateNewWeb(string url)
    {
        string cookie = Request.GetCookieHeader();
        if (url.Contains("http://") || url.Contains("https://"))
        {
            this.url = url;
        }
        else
        {
            this.url = string.Format("http://{0}", url);
        }
        // The session cookie goes into both the web view's cookie store and a request header, and
        // only for addresses with the same origin as the configured server.
        bool sendCookie = IsServerUrl(this.url);
        if (sendCookie)
        {
            UniWebView.SetCookie(this.url, cookie);
        }
        // The old component is destroyed before a new one is added, so a single UniWebView sits on
        // WebContainer.
        if (webView != null)
        {
            webView.Hide();
            UnityEngine.Object.DestroyImmediate(webView);
            Debug.LogError("Destroy webView");
        }
        // Recorded before loading so that Reload after DestoryWeb reopens this address.
        webUrl = this.url;
        webView = WebContainer.gameObject.AddComponent<UniWebView>();
        if (sendCookie)
        {
            webView.SetHeaderField("Cookie",cookie);
        }
        webView.Show();
        // The frame follows WebContainer, and UpdateFrame in the finish handler reapplies it after
        // each load.
        webView.ReferenceRectTransform = WebContainer;
        webView.SetSpinnerText("正在加载中请耐心等待...");
        webView.SetShowSpinnerWhileLoading(true);
        // Runs after every page finish, including later navigations inside the same web view.
        webView.OnPageFinished += delegate (UniWebView view, int statusCode, string backurl)
        {
            ViewWrapper.LoadingState(false);
            view.UpdateFrame();
            // Registering http and https as URL schemes makes navigations to them arrive as
            // messages on OnMessageReceived instead of loading directly. This is why article links
            // reach View_OnMessageReceived.
            view.AddUrlScheme("http");
            view.AddUrlScheme("https");
            // Calls the page's SetUnityEvent function; only the result code is logged.
            view.EvaluateJavaScript("SetUnityEvent()", delegate (UniWebViewNativeResultPayload payload)
            {
                Debug.LogError("SetUnityEventResultCode : " + payload.resultCode);
            });
            // Removing the handler before adding it keeps a single subscription, even though this
            // code runs on every page load.
            view.OnMessageReceived -= View_OnMessageReceived;
            view.OnMessageReceived += View_OnMessageReceived;
        };
        // On close, the handler clears stored HTTP auth for two hosts, all cookies and the cache,
        // then returns true to allow the close.
        webView.OnShouldClose += WebView_OnShouldClose;
        webView.Load(this.url);
    }

    /// <summary>
    /// Same-origin test against the configured server: schemes and hosts are compared
    /// case-insensitively and ports must be equal. Because Uri fills in default ports, an http
    /// address with no port matches a server URL with an explicit port 80, while an https address
    /// on the same host does not match. Input that cannot be parsed returns false.
    /// </summary>
    private bool IsServerUrl(string target)
    {
        System.Uri server;
        System.Uri uri;
        if (!System.Uri.TryCreate(Config.config.ServerUrl, System.UriKind.Absolute, out server) ||
            !System.Uri.TryCreate(target, System.UriKind.Absolute, out uri))
        {
            return false;
        }
        return string.Equals(server.Scheme, uri.Scheme, System.StringComparison.OrdinalIgnoreCase) &&
            string.Equals(server.Host, uri.Host, System.StringComparison.OrdinalIgnoreCase) &&
            server.Port == uri.Port;
    }

    private bool WebView_OnShouldClose(UniWebView webView)
    {
        UniWebView.ClearHttpAuthUsernamePassword("http://203.0.113.10/", string.Empty);
        UniWebView.ClearHttpAuthUsernamePassword("http://www.coursecloud.example/",string.Empty);
        UniWebView.ClearCookies();
        webView.CleanCache();
        return true;
    }

    /// <summary>
    /// The checks are independent ifs, so a path matching several substrings runs each matching
    /// handler in this order. Only the image branch can return early, which skips the later checks.
    /// </summary>
    private void View_OnMessageReceived(UniWebView webView, UniWebViewMessage message)
    {
        Debug.LogError("OnMessageReceived:" + message.Path);
        if (message.Path.Contains("platform/lorelib/model/"))
        {
            OnModelShow(message);
        }
        if (message.Path.Contains("videodata="))
        {
            OnTaskMovieEnd(message);
        }
        if (message.Path.Contains("assessgroup"))
        {
            OnToAssess(message);
        }
        if (message.Path.Contains("video="))
        {
            OnVideoEvent(message);
        }
        if (message.Path.Contains("image="))
        {
            if (IsTitleImg(message.Path))
            {
                return;
            }
            // The image address is taken as the third '/'-separated segment of the path.
            string url = message.Path.Split('/')[2];
            TextureModal modal = new TextureModal(url);
            // The web view is hidden while the texture modal is open and shown again through the
            // modal's action.
            modal.Created(ViewWrapper.curView.rectTransform, delegate ()
            {
                webView.Hide();
                modal.Show();
            });
            modal.SetAction(delegate ()
            {
                webView.Show();
            });
        }
        if (message.Path.Contains("ModelViewer"))
        {
            OnToLooker(message.Path);
        }
        if (message.Args != null)
        {
            // A missing "kind" key makes the dictionary indexer throw, and the catch then logs
            // every argument instead.
            try
            {
                if (message.Args["kind"] == "rabbit-hd" ||
                    message.Args["kind"] == "rabbit-hdk" ||
                    message.Args["kind"] == "rabbit-vk")
                {
                    Debug.LogError(message.Path);
                    Debug.LogError("openInfoModal");
                    // For these three kinds, the page is asked to show an info modal instead of
                    // opening the resource.
                    webView.EvaluateJavaScript("openInfoModal(\"提示\",\"此类型资源请到PC端作答\")");
                }
            }
            catch
            {
                foreach (KeyValuePair<string, string> pair in message.Args)
                {
                    Debug.LogError(string.Format("{0}:{1}", pair.Key, pair.Value));
                }
            }

        }
        // Article links open in a fresh web view through CreateNewWeb, which replaces the current
        // one.
        if (message.Path.Contains("/platform/lorelib/article/"))
        {
            CreateNewWeb(message.Path);
        }
    }
    /// <summary>
    /// Returns true when the path contains any of three fixed characters; such images are not
    /// opened in the texture modal.
    /// </summary>
    bool IsTitleImg(string path)
    {
        if (path.Contains("学"))
        {
            return true;
        }
        if (path.Contains("练"))
        {
            return true;
        }
        if (path.Contains("考"))
        {
            return true;
        }
        return false;
    }
    void OnModelShow(UniWebViewMessage message)
    {
        // The path must split into exactly two pieces around "/model/". For example, "x/model/3"
        // gives index 3; any other count returns before the upload.
        string[] urls = message.Path.Split(new string[] { "/model/" }, System.StringSplitOptions.RemoveEmptyEntries);
        int index = 0;
        if (urls.Length == 2)
        {
            index = urls[1].ToInt();
        }
        else
        {
            return;
        }
        NormalData normalData = new NormalData();
        normalData.index = index;
        ArticleScoreInfo score = new ArticleScoreInfo();
        // Each of these argument keys must be present, or the indexer throws before the upload and
        // navigation happen.
        score.loreid = message.Args["loreid"].ToInt();
        score.taskid = message.Args["taskid"].ToInt();
        score.dir = message.Args["dir"];
        score.artid = message.Args["artid"].ToInt();
        score.mode = message.Args["mode"].ToInt();
        score.kind = message.Args["kind"];
        score.md5 = message.Args["md5"];
        // The score is fixed at 100, and navigation to the model view does not wait for the upload
        // result.
        score.score = 100;
        Controller.Call<Routes>().SetUserTaskLoreSourceData(score, delegate (ResultData result)
        {
            if (!result.Success())
            {
                Debug.LogError("模型分数上传失败");
            }
        });
        Controller.Call<Page>().ToModelView(this, DataModel.CreateDatas(normalData));           
    }
    void OnTaskMovieEnd(UniWebViewMessage message)
    {
        // The text between the first "videodata=" and any later occurrence is parsed as JSON into
        // ArticleScoreInfo.
        string jsonData = message.Path.Split(new string[] { "videodata=" }, System.StringSplitOptions.None)[1];
        Debug.LogError("ArticleScoreInfo:" + jsonData);
        ArticleScoreInfo scoreInfo = jsonData.ConvertJson<ArticleScoreInfo>();
        // Only students submit, and only while the task is not over time; other users get no
        // message.
        if (UserMger.Ins.User.IdentityType == IdentityType.Student)
        {
            if (!task.IsOverTime())
            {
                Controller.Call<Routes>().SetUserTaskLoreSourceData(scoreInfo, delegate (ResultData result)
                {
                    if (result.Success())
                    {
                        ModalUtility.Nonmodal("视频作答完成！");
                    }
                    else
                    {
                        ModalUtility.Nonmodal("视频作答数据提交失败！");
                    }
                });
            }
            else
            {
                ModalUtility.Nonmodal("任务已结束");
            }
        }
    }
    void OnVideoEvent(UniWebViewMessage message)
    {
        // Removes every "video=" occurrence. The part before the first '&' is used for the pause
        // call, while the whole string still goes to ToMovie.
        string videoURL = message.Path.Replace("video=", string.Empty);
        string callAbleURL = videoURL.Split('&')[0];
        // Backslashes are escaped before quotes so the address forms a valid JavaScript string
        // literal; for example, a\b"c becomes a\\b\"c.
        string pauseRequest = string.Format("pauseVideo(\"{0}\")", callAbleURL.Replace("\\", "\\\\").Replace("\"", "\\\""));
        Debug.LogError("pause request : " + pauseRequest);
        webView.EvaluateJavaScript(pauseRequest, delegate (UniWebViewNativeResultPayload payload)
        {
            // The payload is only logged when the result code is "0".
            if (payload.resultCode.Equals("0"))
            {
                Debug.LogError("pauseVideo : " + payload.data);
            }
        });
        ToMovie(videoURL);
    }
    void OnToLooker(string url)
    {
        Controller.Call<Page>().ToLookerView(this);
    }
    void ToMovie(string video)
    {
        if (RabbitUtility.mode == TestType.Phone)
        {
            Debug.LogError(video);
        }
        // The page is destroyed before switching views; needReload makes OnEnable rebuild it when
        // this view returns.
        DestoryWeb();
        // Example: "/upload/abc.mp4&2" splits to "abc.mp4&2", then to md5 "abc.mp4" and mode "2",
        // and the score's md5 keeps only "abc". Without a '&' part, mode stays empty and TryParse
        // leaves the score mode at 0.
        string[] modes = video.Split(new string[] { "/upload/" }, System.StringSplitOptions.RemoveEmptyEntries);
        modes = modes[0].Split(new string[] { "&" }, System.StringSplitOptions.RemoveEmptyEntries);
        string md5 = modes[0];
        string mode = string.Empty;
        if (modes.Length > 1)
        {
            mode = modes[1];
        }
        Debug.LogError("url:" + video + ",mode:" + mode);
        NormalData normalData = new NormalData()
        {
            url = Config.config.GetUploadUrl(md5),
        };
        // An existing NormalData has its url updated in place, so the data model keeps a single
        // entry.
        if (data.GetData<NormalData>() != null)
        {
            data.GetData<NormalData>().url = normalData.url;
        }
        else
        {
            data.AddData(normalData);
        }

        // A score record is added only when a task is present, and its fields come from the
        // ArticleInfo read in Initialize.
        if (task != null)
        {
            ArticleScoreInfo scoreData = new ArticleScoreInfo();
            scoreData.taskid = task.TaskID;
            scoreData.kind = "rabbit-video";
            scoreData.loreid = articleInfo.LoreID;
            scoreData.md5 = md5.Split('.')[0];
            scoreData.artid = articleInfo.ArtID;
            scoreData.dir = articleInfo.Dir;
            int.TryParse(mode, out scoreData.mode);
            scoreData.score = 100;
            data.AddData(scoreData);
        }
        // Passes this view's own data model, now holding the video url and any score, to the movie
        // view.
        Controller.Call<Page>().ToMovieView(this, data);
    }
    /// <summary>
    /// Builds the assessment view's data in one of three ways: from a PageArticleInfo, which
    /// returns early; from an article task; or from the plain article. In the last case, with no
    /// article, the id is the last segment of the current url, so a url ending in /article/42 gives
    /// tid 42. Failed integer parses leave 0.
    /// </summary>
    void OnToAssess(UniWebViewMessage backMessage)
    {
        Debug.LogError(backMessage);
        DestoryWeb();
        DataModel assessData = new DataModel();
        PageArticleInfo pageArticle = data.GetData<PageArticleInfo>();
        if (pageArticle != null)
        {
            SourceInfo source = new SourceInfo();
            source.tid = pageArticle.ArtID;
            source.select = SelectSourceType.Article;
            string mode = backMessage.Args["mode"];
            ArticleInfo new_article = new ArticleInfo();
            int.TryParse(mode, out new_article.Mode);
            assessData.AddData(source, new_article);           
            AssessView view_a = Controller.Call<Page>().ToAssessView(ViewWrapper.curView, assessData);
            view_a.backEnable = false;
            return;
        }
        if (task != null && task.IsAritcleTask())
        {
            // When arguments are present, they are copied into a score tied to the article's
            // AgoArtID. With no arguments, the source is marked Limited instead.
            if (backMessage.Args.Count > 0)
            {
                ArticleScoreInfo score = new ArticleScoreInfo();
                string taskid = backMessage.Args["taskid"];
                int.TryParse(taskid, out score.taskid);
                string loreid = backMessage.Args["loreid"];
                int.TryParse(loreid, out score.loreid);
                string artid = backMessage.Args["artid"];
                int.TryParse(artid, out score.artid);
                string mode = backMessage.Args["mode"];
                int.TryParse(mode, out score.mode);
                score.dir = backMessage.Args["dir"];
                score.md5 = backMessage.Args["md5"];
                score.kind = backMessage.Args["kind"];
                ArticleInfo article = data.GetData<ArticleInfo>();
                SourceInfo source = new SourceInfo();
                source.tid = article.AgoArtID;
                source.select = SelectSourceType.Article;
                assessData.AddData(source, score);
            }
            else
            {
                SourceInfo source = new SourceInfo();
                source.tid = data.GetData<ArticleInfo>().AgoArtID;
                source.select = SelectSourceType.Article;
                source.Limited = true;
                assessData.AddData(source);
            }
        }
        else
        {
            if (article != null)
            {
                SourceInfo source = new SourceInfo();
                source.tid = article.ArtID;
                source.select = SelectSourceType.Article;
                assessData.AddData(source);
            }
            else
            {
                string[] strs = url.Split('/');
                SourceInfo source = new SourceInfo();
                int.TryParse(strs[strs.Length - 1], out source.tid);
                source.select = SelectSourceType.Article;
                assessData.AddData(source);
            }
        }
        
        // The task and ArticleInfo, when present, are added after the source for every branch that
        // reaches this point.
        if (task != null)
        {
            assessData.AddData(task);
        }
        if(data.GetData<ArticleInfo>()!=null)
        {
            assessData.AddData(data.GetData<ArticleInfo>());
        }
        AssessView view = Controller.Call<Page>().ToAssessView(ViewWrapper.curView, assessData);
        // Back is disabled on the assessment view in both the early-return path and this one.
        view.backEnable = false;
    }
}
}
#endregion
